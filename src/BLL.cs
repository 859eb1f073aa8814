/*
 * Coordinates startup, product switching and shutdown of the back end through a singleton. InitBLL
 * applies HALCON system settings, reads configuration through AppCfg, starts the save writers and
 * the GC timer held by BaseSvr, initializes the pie object in _cwp and ranks defect classes into a
 * priority list. Once _isInited is set, later InitBLL calls only reread configuration.
 * ChangeProduct switches the current product and reinitializes the same pie object. Release stops
 * everything InitBLL started and clears _isInited so that the next InitBLL does a full start. The
 * static stopFlag links Release to the RefreshCWP polling loop, and helpers launch Python scripts
 * and format Win32 error codes.
 */
using Sense.Socket.AOIClient;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using System.Linq;
using System.Net.NetworkInformation;

using HalconDotNet;
using System.IO;

using System.Text.Json;
using Sense.Grpc.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sense.Client.Model;

namespace Sense.Algorithm.Silicon
{
    public class BLL
    {
        #region 单例模式
        /// <summary>
        /// Created eagerly with the type, and building it creates the pie object. Because the
        /// constructor is private, every static property reads this one instance.
        /// </summary>
        private static readonly BLL instance = new BLL();

        static int ShmNum = 100;
        /// <summary>
        /// Set by Release and cleared by a full InitBLL; RefreshCWP checks it once per loop and
        /// returns when it is set.
        /// </summary>
        static bool stopFlag = false;

        /// <summary>
        /// Process most recently started by RunPythonScript; each call replaces it and disposes it
        /// after the script exits.
        /// </summary>
        private Process p = null;
        [DllImport("Kernel32.dll", EntryPoint = "FormatMessage")]
        public static extern int FormatMessage(int flag, ref IntPtr source, int msgid, int langid, ref string buf, int size, ref IntPtr args);

        public delegate void AppendTextCallback(string text);

        CreateWaferPie _cwp;
        /// <summary>
        /// The same pie object is kept for the lifetime of the singleton; ChangeProduct and InitBLL
        /// stop or reinitialize it rather than replace it.
        /// </summary>
        public static CreateWaferPie CWP { get { return instance._cwp; } }
        private BLL()
        {
            _cwp = new CreateWaferPie();
        }
       

        public static BLL Instance => instance;
        bool _isInited = false;

        bool _isRunning = false;
        bool _isFirst = true;
        public static bool IsFirst { get { return instance._isFirst; } set { instance._isFirst = value; } }

        bool _isPython = false;
        bool _isTCP = false;
        bool _isMinimized = true;
        /// <summary>
        /// 运行LED时是否需要恢复窗体
        /// </summary>
        public static bool IsMinimized { get { return instance._isMinimized; } set { instance._isMinimized = value; } }
        /// <summary>
        /// 开机时会自动启动软件，
        /// </summary>
        public static bool IsOffline { get; set; }
        #endregion

       
        public static bool IsInited { get { return instance._isInited; } }
        public static bool IsRunning { get { return instance._isRunning; } set { instance._isRunning = value; } }



        /// <summary>
        /// 只读参数文件，不进行切换，modelType错误时初始化前切换料型
        /// </summary>
        /// <param name="update">是否刷新图片</param>
        /// <returns></returns>
        public static bool InitCfg(bool update=false)
        {
            string sMsg;
           // By position this reads with offline true, isHost false and readAll false, unlike the
           // call in InitBLL. The message is dropped, so callers only see the bool.
           return AppCfg.Instance.ReadCfg(out sMsg, update, true, false, false);
        }



        /// <summary>
        /// The first successful call performs the full start. While _isInited is true, later calls
        /// only reread configuration and reinitialize the pie object, and they leave priority
        /// empty.
        /// </summary>
        public static bool InitBLL(out string sMsg, out List<int> modelIDs, out List<int> priority, bool update = false, bool offline = false, bool isHost = false,bool readAll=true)
        {
            BaseSvr bs = BaseSvr.Instance;
            LogHelper.WriteLogs("debug:", "逻辑层开始初始化！");
            IsOffline = offline;//设置是否离线
            // These HALCON system settings run on every call before the initialized check, so the
            // reread path applies them again.
            HalconDotNet.HSystem.SetSystem("parallelize_operators", "true");//算子并行 
            HalconDotNet.HSystem.SetSystem(new HTuple("width"), new HTuple(10000));
            HalconDotNet.HSystem.SetSystem(new HTuple("height"), new HTuple(10000));
            HalconDotNet.HSystem.SetSystem("init_new_image", "true");
            HalconDotNet.HSystem.SetSystem("temporary_mem_cache", "true"); //默认情况下，Halcon程序在释放图像的时候，内存只是被标记为可用
            sMsg = "";
            bool success = false;
            modelIDs = new List<int>();
            priority = new List<int>();

            if (instance._isInited)
            {
                sMsg = "程序已经初始化，只进行读参操作！";
                // The message set just above is replaced by the out message from ReadCfg. Here the
                // pie object is reinitialized with isHost forced to false, and the ReadCfg result
                // is returned only when that succeeds.
                bool res = AppCfg.Instance.ReadCfg(out sMsg, update, offline, isHost,readAll);
                LogHelper.WriteLogs("debug:", sMsg);
                if (!BLL.CWP.Init(AppCfg.Cfg.CurrProduct, offline, false))
                {
                    sMsg = "饼图对象初始化失败！";
                    AppLog.Error(sMsg);
                    LogHelper.WriteLogs("debug:", sMsg);
                    return false;
                }
                else
                    return res;
            }
            else
            {
                try
                {
                    stopFlag = false;


                    // On failure _isInited stays false, so the next call attempts the full start
                    // again.
                    bool res = AppCfg.Instance.ReadCfg(out sMsg, update, offline, isHost, readAll);
                    if (!res)
                    {
                        string msg = "配置文件初始化失败，请检查是否缺失文件！";
                        AppLog.Error(msg);
                        LogHelper.WriteLogs("debug:", msg);

                        return false;
                    }

                    //启动多线程存图服务
                    AppCfg.ImgWriter.StartSvr();
                    // The eight numbered save writers from BaseSvr start after the main image
                    // writer; Release stops the same group.
                    foreach(ImgFileWriter imgFileWriter in BaseSvr.SaveThreads)
                    {
                        imgFileWriter.StartSvr();
                    }
                    BaseSvr.GC.Start();
                    BaseSvr.IFW.StartSvr();//界面上设置的图片存储
                    if (!BLL.CWP.Init(AppCfg.Cfg.CurrProduct, offline, isHost))
                    {
                        sMsg = "饼图对象初始化失败！";
                        AppLog.Error(sMsg);
                        LogHelper.WriteLogs("debug:", sMsg);

                        return false;
                    }
                    // Running stays off until StartBLL, so a fresh init never begins analysis on
                    // its own.
                    instance._isInited = true;
                    instance._isRunning = false;

                    //对缺陷的优先级排序
                    List<DefectClass> rankedClasses = new List<DefectClass>();
                    // Defect classes with a nonzero NGLevel are sorted ascending and placed first,
                    // and classes with level 0 follow in configuration order. Example: IDs 5, 7
                    // and 2 with levels 3, 0 and 1 give priority [2, 5, 7].
                    List<DefectClass> unrankedClasses = new List<DefectClass>();
                    foreach (DefectClass dc in AppCfg.Cfg.CurrProduct.NGClasses)
                    {
                        // Null entries, the OK class and the two coordinate entries named here are
                        // left out of the ranking.
                        if (dc != null && dc.DefectName != "OK" && dc.DefectName != "坐标缺失" && dc.DefectName != "补全坐标")
                        {
                            if (dc.NGLevel != 0)
                            {
                                rankedClasses.Add(dc);
                            }
                            else
                            {
                                unrankedClasses.Add(dc);
                            }
                        }
                    }
                    // OrderBy is stable, so classes with equal levels keep their configuration
                    // order, and negative levels sort ahead of positive ones.
                    rankedClasses = rankedClasses.OrderBy(o => o.NGLevel).ToList<DefectClass>();
                    rankedClasses.AddRange(unrankedClasses);
                    for (int i = 0; i < rankedClasses.Count; i++)
                    {
                        priority.Add(rankedClasses[i].ID);
                    }

                    success = true;
                }
                catch (Exception ex)
                {
                    // The full exception text goes back to the caller in sMsg, and false is
                    // returned.
                    sMsg = ex.ToString();
                    AppLog.Error("Start BLL Error:" + ex.ToString());
                }
                return success;
            }

        }

        /// <summary>
        /// 切换当前型号
        /// </summary>
        /// <param name="ledType"></param>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        public static bool ChangeProduct(int ledType, out string sMsg, bool offline = false, bool isHost = false)
        {
            bool success = false;
            sMsg = "";
            try
            {
                AppLog.Info($"切换料型开始,旧ID:{AppCfg.Cfg.currrentProductID},新ID:{ledType}");
                // Asking for the current ID returns false with an explanatory message, so callers
                // see no change the same way as a failure.
                if (ledType == AppCfg.Cfg.currrentProductID)
                {
                    sMsg = "要切换的料型与当前料型一致，无需切换";
                    return false;
                }
                // The ID and product are switched before the pie object is stopped and
                // reinitialized; a false return from Init does not restore the previous product.
                AppCfg.Cfg.currrentProductID = ledType;

                AppCfg.Cfg.CurrProduct = AppCfg.Cfg.GetProduct(ledType);
                CWP.Stop();

                if (!BLL.CWP.Init(AppCfg.Cfg.CurrProduct, offline, isHost))
                {
                    sMsg = "饼图对象初始化失败！";
                    AppLog.Error(sMsg);
                    LogHelper.WriteLogs("debug:", sMsg);
                    return false;
                }


                success = true;
            }
            catch (Exception ex)
            {
                sMsg = ex.ToString();
                AppLog.Error("ChangeProduct Error:" + ex.ToString());
            }
            return success;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        private void DeleteOldFiles()
        {
            // Uses the first 10 bytes of SHM2 as a marker. The marker is written and the purge
            // runs only when Read returns 0 and the area is blank after trailing NULs are trimmed,
            // so processes sharing this memory purge once. Any exception ends the purge silently.
            try
            {
                byte[] buffer = new byte[10];
                if (BaseSvr.SHM2.Read(ref buffer, 0, 10) == 0)
                {
                    string strTmp = Encoding.Default.GetString(buffer, 0, buffer.Length).TrimEnd('\0');
                    if (strTmp == "")
                    {
                        strTmp = "DeletDone";
                        // The marker is copied over the blank buffer, so the rest of the 10 bytes
                        // stays NUL.
                        byte[] buf = System.Text.Encoding.Default.GetBytes(strTmp);
                        buf.CopyTo(buffer, 0);//拷贝参数到缓存
                        BaseSvr.SHM2.Write(buffer, 0, 10);

                        DateTime dtNow = DateTime.Now;
                        // Two of the entries are relative and resolve against the current working
                        // directory.
                        string sTmp_log = "D:/workspace/client/inference/Log";
                        string sTmp_log_new = "segment/log";
                        string sTmp_image = "segment/data";
                        string sTmp_bak = "D:/workspace/client/inference/my_csv";
                        string sTmp_detectList = "D:/SoftDatas/SearchEdgeImages/";
                        List<string> list = new List<string>();
                        list.Add(sTmp_log_new);
                        list.Add(sTmp_log);
                        list.Add(sTmp_image);
                        list.Add(sTmp_bak);
                        list.Add(sTmp_detectList);

                        for (int i = 0; i < list.Count; i++)
                        {
                            if (Directory.Exists(list[i]))
                            {
                                // GetFiles is not recursive, so only files directly in each folder
                                // are checked, and subfolders are left alone.
                                string[] files = Directory.GetFiles(list[i]);
                                for (int j = 0; j < files.Length; j++)
                                {
                                    FileInfo fileInfo = new FileInfo(files[j]);
                                    DateTime creatTime = fileInfo.CreationTime;
                                    // Age is taken from the creation time. With saveDays 7, a file
                                    // created 7.5 days ago is deleted and one created 6 days ago
                                    // stays.
                                    if ((dtNow - creatTime).TotalDays > AppCfg.Cfg.saveDays)
                                    {
                                        File.Delete(files[j]);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }

        }
        private void RefreshCWP()
        {
            // Polls once a second until stopFlag is set. Each pass stops and removes pie objects
            // whose stopwatch has run past 200000 ms, that is 200 seconds.
            while (true)
            {
                if (stopFlag)
                    return;
                // Keys are copied first because removing from the dictionary while enumerating it
                // would throw.
                List<string> titles = new List<string>();
                foreach (string key in BaseSvr.CWPMaps.Keys)
                {
                    titles.Add(key);
                }
                for (int i = 0; i < titles.Count; i++)
                {
                    if (BaseSvr.CWPMaps[titles[i]].SW.ElapsedMilliseconds > 200000)
                    {
                        BaseSvr.CWPMaps[titles[i]].Stop();
                        BaseSvr.CWPMaps.Remove(titles[i]);
                        AppLog.Info("删除title：" + titles[i] + "CWP对象");
                    }
                }
                Thread.Sleep(1000);
            }
        }

        static bool CreateShareList()
        {
            return true;
        }

        public static void Release()
        {
            try
            {
                // Set first so that RefreshCWP leaves its loop within about a second.
                stopFlag = true;
               
                if (BaseSvr.CWPMaps.Count > 0)
                {
                    // Mapped pie objects are stopped but left in the map.
                    foreach (CreateWaferPie cwp in BaseSvr.CWPMaps.Values)
                    {
                        cwp.Stop();
                    }
                }
                instance._isMinimized = true;
                BaseSvr.SHM1.Close();
                BaseSvr.SHM2.Close();
                CWP.Stop();
                BaseSvr.GC.Stop();
                BaseSvr.IFW.StopSvr();
                foreach (ImgFileWriter imgFileWriter in BaseSvr.SaveThreads)
                {
                    imgFileWriter.StopSvr();
                }
                AppCfg.ImgWriter.StopSvr();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
            finally
            {
                // Cleared even when a step above throws and the rest are skipped, so the next
                // InitBLL does a full start.
                instance._isInited = false;
                
            }

        }
        /// <summary>
        /// 获取系统的报错信息
        /// </summary>
        /// <param name="errCode"></param>
        /// <returns></returns>
        public static string GetSysErrMsg(int errCode)
        {
            IntPtr tempptr = IntPtr.Zero;
            string msg = null;
            // 0x1300 combines FORMAT_MESSAGE_ALLOCATE_BUFFER, FORMAT_MESSAGE_IGNORE_INSERTS and
            // FORMAT_MESSAGE_FROM_SYSTEM; language 0 lets the system choose.
            FormatMessage(0x1300, ref tempptr, errCode, 0, ref msg, 255, ref tempptr);
            return msg;
        }

        #region 通讯方法
        static ConnectSharedFolder csf=new ConnectSharedFolder();

        static void OnConnect(object msg)
        {
        }

        #endregion


        /// <summary>
        /// 启动Python脚本
        /// </summary>
        static void StartPython()
        {
            string[] strTeps = new string[1];
            string sArgName = @"config\main_parallel_sa_multi_merge_temp.py";//启动.py文件
            strTeps[0] = "start";
            // RunPythonScript waits for the script to exit, so this call blocks until the Python
            // process ends. An exception thrown while launching python.exe is not caught here.
            bool bRes = RunPythonScript(sArgName, "", strTeps);

            if (!bRes)
            {
                string strInfo = "Python脚本启动失败！";
                AppLog.Error(strInfo);
                LogHelper.WriteLogs("debug:", strInfo);
            }
        }


        /// <summary>
        /// Blocks until the Python process exits. Standard error is read and dropped so that the
        /// child never blocks on a full pipe.
        /// </summary>
        public static bool RunPythonScript(string sArgName, string args = "", params string[] teps)
        {
            BLL.instance.p = new Process();
            // The script path is built by appending sArgName to the application base; it is quoted
            // below so that spaces in it survive.
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + sArgName;//获取运行程序完整路径
            AppLog.Info("python path:" + path);
            BLL.instance.p.StartInfo.FileName = "python.exe";
            // This working directory is relative and resolves against the current directory, not
            // the application base.
            BLL.instance.p.StartInfo.WorkingDirectory = "config/";

            // Example: teps holding start with empty args gives the quoted script path, then
            // start, then a trailing space.
            string sArguments = "\"" + path + "\"";
            foreach (string tmp in teps)
            {
                sArguments += " " + tmp;
            }
            sArguments += " " + args;
            BLL.instance.p.StartInfo.Arguments = sArguments;
            BLL.instance.p.StartInfo.UseShellExecute = false;
            BLL.instance.p.StartInfo.RedirectStandardOutput = true;
            BLL.instance.p.StartInfo.RedirectStandardInput = true;
            BLL.instance.p.StartInfo.RedirectStandardError = true;
            BLL.instance.p.StartInfo.CreateNoWindow = true;
            bool bRes = BLL.instance.p.Start();
            // The handler is attached before BeginOutputReadLine, which is when asynchronous
            // reading begins, so no output line is missed.
            BLL.instance.p.OutputDataReceived += p_OutputDataReceived;
            BLL.instance.p.BeginOutputReadLine();
            BLL.instance.p.BeginErrorReadLine();

            // Records whether Process.Start reported a new process.
            BLL.instance._isPython = bRes;

            // Blocks the calling thread until the script exits; the process object is then
            // disposed but stays referenced in p.
            BLL.instance.p.WaitForExit();
            BLL.instance.p.Dispose();

            return bRes;
        }

        // 捕获子程序的输出流并进行显示
        static void p_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream, and empty lines are dropped as well.
            if (!string.IsNullOrEmpty(e.Data))
            {
                AppendText(e.Data + Environment.NewLine);

            }
        }

        public static void AppendText(string text)
        {
 
            Console.WriteLine(text);

        }

        /// <summary>
        /// Clears and recreates five working folders under d:/npy_path. A failed recursive delete
        /// is logged, and CreateDirectory then leaves the existing folder with whatever remained.
        /// An exception from CreateDirectory is not caught; otherwise the method returns true.
        /// </summary>
        static bool DelectDir()
        {
            string filepath = "d:/npy_path/ing";
            if (Directory.Exists(filepath))
            {
                try
                {
                    
                    FileExec.DeleteDirRecu(filepath);
                }
                catch (Exception ex)
                {

                    AppLog.Error(ex.ToString());
                }
            }
            Directory.CreateDirectory(filepath);

            filepath = "d:/npy_path/ok";
            if (Directory.Exists(filepath))
            {
                try
                {

                    FileExec.DeleteDirRecu(filepath);
                }
                catch (Exception ex)
                {

                    AppLog.Error(ex.ToString());
                }
            }
            Directory.CreateDirectory(filepath);

            filepath = "d:/npy_path/pos_set";
            if (Directory.Exists(filepath))
            {
                try
                {

                    FileExec.DeleteDirRecu(filepath);
                }
                catch (Exception ex)
                {

                    AppLog.Error(ex.ToString());
                }
            }
            Directory.CreateDirectory(filepath);
            filepath = "d:/npy_path/pathfile";
            if (Directory.Exists(filepath))
            {
                try
                {

                    FileExec.DeleteDirRecu(filepath);
                }
                catch (Exception ex)
                {

                    AppLog.Error(ex.ToString());
                }
            }
            Directory.CreateDirectory(filepath);
            filepath = "d:/npy_path/index";
            if (Directory.Exists(filepath))
            {
                try
                {

                    FileExec.DeleteDirRecu(filepath);
                }
                catch (Exception ex)
                {

                    AppLog.Error(ex.ToString());
                }
            }
            Directory.CreateDirectory(filepath);
            return true;
        }

        /// <summary>
        /// 开始分析数据
        /// </summary>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        public static bool StartBLL(out string sMsg)
        {
            sMsg = "";
            bool bFlag = false;
            try
            {
               
                // Only the shared running flag changes here, since nothing is started; StopBLL
                // clears the flag the same way.
                instance._isRunning = true;
                bFlag = true;
            }
            catch (Exception ex)
            {
                sMsg = ex.ToString();
            }
            return bFlag;
        }
        public static bool StopBLL(out string sMsg)
        {
            sMsg = "";
            bool bFlag = false;

            try
            {
                instance._isRunning = false;

                bFlag = true;
            }
            catch (Exception ex)
            {
                sMsg = ex.ToString();
            }
            return bFlag;

        }

      
    }
}

/*
 * Holds the inspection configuration in one lazily created object: an AppCfgInfo with its product
 * list (each ProductInfo with positions and per-channel defect settings), the socket settings, and
 * image writers. ReadCfg is the entry point: it loads config_socket.xml, on the first call starts
 * the platform socket client and loads appconfig.xml, then fills the products either from numbered
 * folders under the base directory (offline) or from the remote material service (online), and
 * finally picks the current and set product. SaveCfg writes appconfig.xml and every product.xml
 * back and, when asked, uploads the set product's files to the service. InitFileTime records file
 * write times so that a later commit sends only files changed since then. The static isFirst flag
 * is shared by ReadCfg, SaveCfg and CommitAll so the socket client is started once. The static
 * accessors read the instance field directly, so Instance must be read before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Sense.Client.Proto;
using Google.Protobuf;
using Algorithm;
using Sense.Client.SDK;
using Sense.Socket.AOIClient;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using static Algorithm.MPDoubleComboBox;
using Traceability;
using Sense.Client.Modules.Proto;
using System.ComponentModel.Design;

namespace Sense.Algorithm.Silicon
{
    //算法参数及数据的统一管理类
    public class AppCfg
    {
        /// <summary>
        /// Relative file name, so it resolves against the process working directory, not against
        /// baseDirectory as the ini files do.
        /// </summary>
        static string AppConfigFile = "appconfig.xml";
        static string AppConfigPath = "";
        static string AppINIFile = "config.ini";
        /// <summary>
        /// Both ini helpers are static but assigned in the private constructor, from files in the
        /// application base directory.
        /// </summary>
        static IniFileHelper IniCfg;
        static IniFileHelper ClientIniCfg;
        /// <summary>
        /// True until a method has started the socket client; ReadCfg sets it back to true when it
        /// throws, so the next call starts the client again and rereads appconfig.xml.
        /// </summary>
        static bool isFirst = true;
        /// <summary>
        /// Created on the first read of Instance. LanPort, ImgWriter, ImgWriters and Cfg
        /// dereference this field without creating it, so they throw NullReferenceException if read
        /// before Instance.
        /// </summary>
        static AppCfg instance = null;
        LanInfo lanPort;
        string baseDirectory = "";

        ImgFileWriter imgWriter = null;
        List<ImgFileWriter> imgWriters = null;

        /// <summary>
        /// ReadCfg and LoadLocalDatas replace this object with a newly deserialized one. Any caller
        /// that kept the reference from Cfg before a reload still holds the old object.
        /// </summary>
        AppCfgInfo CfgInfo; //由这里维护一个料型信息
        /// <summary>
        /// Maps a file's full path to its LastWriteTime. InitFileTime fills it for the set product
        /// and SaveCfg compares against it to decide which files to upload.
        /// </summary>
        static Dictionary<string, DateTime> fileLastTime = new Dictionary<string, DateTime>();
        /// <summary>
        /// Lazy creation uses a plain null check with no lock.
        /// </summary>
        public static AppCfg Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppCfg();
                    
                }
                return instance;
            }
        }
        /// <summary>
        /// Private so the only way to get an object is through Instance. The ini helpers are built
        /// from AppDomain's base directory, while the xml files elsewhere use relative paths.
        /// </summary>
        private AppCfg()
        {
            CfgInfo = new AppCfgInfo();
            baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            IniCfg = new IniFileHelper(baseDirectory + AppINIFile);
            ClientIniCfg = new IniFileHelper(baseDirectory + "config_client.ini");
            imgWriters = new List<ImgFileWriter>();
            imgWriter = new ImgFileWriter();
            isFirst = true;
            lanPort = new LanInfo();
        }
        public  static LanInfo LanPort
        {
            get=>instance.lanPort;
        }
        /// <summary>
        /// Returns the single writer created in the constructor; the list behind ImgWriters starts
        /// empty and is only exposed, not filled here.
        /// </summary>
        public static ImgFileWriter ImgWriter
        {
            get => instance.imgWriter;
        }
        public static List<ImgFileWriter> ImgWriters
        {
            get
            {
                return instance.imgWriters;
            }
        }
        /// <summary>
        /// Returns the live object, so panels that edit it change what SaveCfg later writes.
        /// </summary>
        public static AppCfgInfo Cfg  //传出数据给面板调用
        {
            get
            {



                return instance.CfgInfo;
            }
                   

        }
        /// <summary>
        /// Returns the result of LoadLocalDatas or LoadHostDatas, with msg coming from the chosen
        /// loader. Any exception is logged and makes the result false; products loaded before the
        /// throw stay in CfgInfo. offline picks the folder loader; isHost and readAll are passed
        /// through to the host loader.
        /// </summary>
        public bool ReadCfg(out string msg, bool update = false, bool offline = false, bool isHost = false, bool readAll = true)
        {
            msg = "";
            bool _OperResult = false;
            try
            {
                //加载本地数据config_socket.xml，获取数据库服务器ip,port.
                if (File.Exists("config_socket.xml"))
                {
                    // When config_socket.xml is missing, a default LanInfo is created and written
                    // out, so the next start reads that file.
                    instance.lanPort = APSerializer.XmlDeserialize<LanInfo>("config_socket.xml");

                }
                else
                {
                    instance.lanPort = new LanInfo();
                    APSerializer.XmlSerialize(instance.lanPort, "config_socket.xml");

                }
                // The account, password and address are copied into CreateWaferPie on every call,
                // so edits to config_socket.xml take effect at the next ReadCfg.
                CreateWaferPie.AccountName = instance.lanPort.AccountName;
                CreateWaferPie.PassWord = instance.lanPort.PassWord;
                CreateWaferPie.Address = instance.lanPort.Address;

                // Only the first call initialises the client and starts it on a background thread;
                // ReadCfg goes on without waiting for the start to finish, and the thread does not
                // keep the process alive.
                if (isFirst)
                {
                    //开启socket连接数据库
                    PlatformSocketClient.Instance.Init("AOIAlgorithm");
                    PlatformSocketHandler.milliseconds = 15000;
                    Thread initThread = new Thread(() => PlatformSocketClient.Instance.Start()) { IsBackground = true };
                    initThread.Start();
                    isFirst = false;

                    // appconfig.xml is read only here on the first call; later calls keep the
                    // object in memory and only reload its product list. Without the file a
                    // default AppCfgInfo is used.
                    if (File.Exists(AppConfigFile))
                    {
                        instance.CfgInfo = APSerializer.XmlDeserialize<AppCfgInfo>(AppConfigFile);

                    }
                    else //如果没有则重新建立一个本地的appcfg
                    {
                        instance.CfgInfo = new AppCfgInfo();
                        
                    }
                    
                }
                if (offline)
                {
                    _OperResult = LoadLocalDatas(out msg);
                   
                }
                else
                {
                    _OperResult = LoadHostDatas(out msg, isHost, readAll);
                }
                // CurrProduct is resolved from currrentProductID, with a fallback to the first
                // product. Example: currrentProductID 5 and products with ids 3 and 7 give
                // CurrProduct = product 3 and currrentProductID 3. With an empty list CurrProduct
                // stays null.
                instance.CfgInfo.CurrProduct = instance.CfgInfo.GetProduct(instance.CfgInfo.currrentProductID);
                if (instance.CfgInfo.CurrProduct == null && instance.CfgInfo.products.Count > 0)  //第一次打开时会执行
                {
                    AppLog.Error("未能成功获取到当前在检料型：" + instance.CfgInfo.currrentProductID + ",将以料型列表内第一个id:" + instance.CfgInfo.products[0].id + "作为在检料型");

                    instance.CfgInfo.CurrProduct = instance.CfgInfo.products[0];
                    instance.CfgInfo.currrentProductID = instance.CfgInfo.products[0].id;
                }
                // setProductID must name a loaded product; if not, it follows currrentProductID,
                // which the step above has just checked.
                if (instance.CfgInfo.GetProduct(instance.CfgInfo.setProductID) == null)
                {
                    AppLog.Error("当前设置建档料型ID:" + instance.CfgInfo.setProductID + "不存在,将设置为currrentProductID:" + instance.CfgInfo.currrentProductID);
                    instance.CfgInfo.setProductID = instance.CfgInfo.currrentProductID;
                }

                // Reset on every read, so show mode never survives a reload.
                instance.CfgInfo.showMode = false; //试机模式，保证不会写入数据库。
                if (isFirst)
                {
                    isFirst = false;
                }
            }
            catch (Exception e)
            {
                // Setting isFirst back makes the next ReadCfg start the client again and reload
                // appconfig.xml.
                AppLog.Error("ReadCfg Error:" + e.ToString());
                isFirst = true;
            }
            return _OperResult;
        }

        /// <summary>
        /// Rebuilds the product list from subfolders of the base directory whose names parse as
        /// integers, each being a product id with its own product.xml. appconfig.xml is read first
        /// with no existence check, so a missing file throws into ReadCfg's catch. Returns false
        /// only when no numeric folder exists; msg stays empty in every case.
        /// </summary>
        private bool LoadLocalDatas(out string msg)
        {
            msg = "";


            {
                instance.CfgInfo = APSerializer.XmlDeserialize<AppCfgInfo>(AppConfigFile);//先从本地读取appconfig.xml
                // Example: folders "12", "Logs" and "7" give ids 12 and 7, in the order
                // Directory.GetDirectories returns them; "Logs" is ignored.
                string[] dirs = Directory.GetDirectories(baseDirectory);
                List<int> productIDs = new List<int>();
                foreach (string dir in dirs)
                {
                    string pid = Path.GetFileName(dir);
                    int id;
                    if (int.TryParse(pid, out id))
                    {
                        productIDs.Add(id);
                    }
                }
                if (productIDs.Count > 0)
                {
                    // The list is cleared only when at least one numeric folder exists, so with
                    // none the products from appconfig.xml stay.
                    instance.CfgInfo.products.Clear();
                    foreach (int pID in productIDs)
                    {
                        string productDir = baseDirectory + pID + "/";

                        ProductInfo one = null;

                        // The existence check and the read use the same folder, written with and
                        // without an extra slash. A folder without product.xml leaves one null and
                        // is only logged below.
                        if (File.Exists(baseDirectory + "/" + pID + "/product.xml"))
                        {
                            // Whatever the try does, the finally block reads the file again, so
                            // one always holds that second read; if it throws, the exception
                            // leaves the method. CheckDefectType in the catch only writes to the
                            // console.
                            try
                            {
                                one = APSerializer.XmlDeserialize<ProductInfo>(productDir + "product.xml");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                                CheckDefectType(productDir + "product.xml");
                            }
                            finally
                            {
                                one = APSerializer.XmlDeserialize<ProductInfo>(productDir + "product.xml");
                            }
                            one.id = pID;
                            one.xmlName = productDir + "product.xml";
                        }
                        if (one != null)
                        {
                            // A product with no positions gets a position 1 built from the
                            // product-level shm size, regions and reduce-save flag, so later code
                            // can always loop over Positions.
                            if (one.Positions.Count == 0)
                            {
                                PositionInfo pos = new PositionInfo();

                                pos.id = 1;
                                pos.ShmWidth = one.ShmWidth;
                                pos.ShmHeight = one.ShmHeight;
                                pos.Regions = one.Regions;
                                pos.IsReduceSave = one.IsReduceSave;
                                one.Positions.Add(pos);
                            }
                            foreach (var pos in one.Positions)
                            {
                                foreach (var ch in pos.MulRegions)
                                {

                                }
                                // Pads MulRegions up to ChannelCount. Example: ChannelCount 3 with
                                // two regions adds one new ChannelDefectInfo; a longer list is
                                // left as is.
                                for (int i = pos.MulRegions.Count; i < pos.ChannelCount; i++)
                                    pos.MulRegions.Add(new ChannelDefectInfo());
                            }
                            // The normalized product, including the added position and regions, is
                            // written back to its own product.xml before it joins the list.
                            APSerializer.XmlSerialize<ProductInfo>(one, one.xmlName); //会把多余节点删除。
                            instance.CfgInfo.products.Add(one);//从本地参数添加
                        }
                        else
                        {

                            AppLog.Error("本地和远程数据都无此料型的product.xml文件，请手动配置！id:" + pID);

                        }


                    }
                }
                else
                {
                    Logger.LogError("读取数据库所有料型参数出错：" + productIDs.Count, null);

                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// First reads the general parameter set into Cfg, then walks every remote material, takes
        /// its AiId as the product id, loads product.xml from the service, merges the NG defect
        /// template, and overlays per-position settings. Returns false with msg when either the
        /// general parameters or the material list cannot be fetched; otherwise true, even if some
        /// materials are skipped.
        /// </summary>
        private bool LoadHostDatas(out string msg, bool isHost = false, bool readAll = true) //从服务器获取
        {
            //先获取general参数.
            msg = "";
            var r = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, "AlgorithmGeneralParam", "", true);
            // Duplicate parameter names keep their first value.
            Dictionary<string, string> currConfigs = new Dictionary<string, string>();
            if (r.IsSuccess)
            {
                foreach (var item in r.Datas)
                {
                    if (!currConfigs.ContainsKey(item.ParamName))
                    {
                        currConfigs.Add(item.ParamName, item.ParamValue);
                    }
                }

            }
            else
            {

                AppLog.Error("获取远程数据失败：" + r.ErrorMsg);
                msg = "任务超时";
                // The general-parameter failure ends the load before any product is touched.
                return false;
            }
            string stemp;
            int iTemp;
            bool found;
            iTemp = 1;
            // The default of 1 is only seen when led_type is missing. A value that is present but
            // not numeric leaves iTemp at 0 before the found check, so the current id is then not
            // changed.
            found = currConfigs.TryGetValue("led_type", out stemp) && int.TryParse(stemp, out iTemp); //读取批次ID
            if (found)
            {
                Cfg.currrentProductID = iTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.currrentProductID" + "," + "led_type");
            }
            AppLog.Info("当前在检型号ID," + "currrentProductID" + ":" + Cfg.currrentProductID);

            // Each parameter below follows one pattern: Cfg is written only when the key exists
            // and parses, so on failure it keeps its earlier value from appconfig.xml or a
            // previous read and the miss is logged. The preset before each TryParse therefore
            // never reaches Cfg.
            bool bTemp;
            bTemp = false;
            found = currConfigs.TryGetValue("save_no_chip", out stemp) && bool.TryParse(stemp, out bTemp);
            if (found)
            {
                Cfg.SaveNoChip = bTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.SaveNoChip" + "," + "save_no_chip");
            }
            AppLog.Info("保存没有小料原图," + "SaveNoChip" + ":" + Cfg.SaveNoChip);

            // TryGetValue overwrites stemp, with null when the key is missing, so the "F" preset
            // has no effect; SaveDisk keeps its earlier value in that case.
            stemp = "F";
            found = currConfigs.TryGetValue("save_disk", out stemp);
            if (found)
            {
                Cfg.SaveDisk = stemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.SaveDisk" + "," + "save_disk");
            }
            // Keeps only the first character. Example: "D:" or "Data" becomes "D".
            if (Cfg.SaveDisk.Length > 1) Cfg.SaveDisk = Cfg.SaveDisk.Substring(0, 1);  //保证文件系统只有1个字符长
            AppLog.Info("文件保存路径," + "SaveDisk" + ":" + Cfg.SaveDisk);

            stemp = "D:/SoftDatas/SingleImages/";
            found = currConfigs.TryGetValue("save_path", out stemp);
            if (found)
            {
                Cfg.save_path = stemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.save_path" + "," + "save_path");
            }
            AppLog.Info("小图保存路径," + "save_path" + ":" + Cfg.save_path);


            bTemp = false;
            found = currConfigs.TryGetValue("ng_need_save", out stemp) && bool.TryParse(stemp, out bTemp);
            if (found)
            {
                Cfg.save_ng = bTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.save_ng" + "," + "ng_need_save");
            }
            AppLog.Info("保存NG小图," + "save_ng" + ":" + Cfg.save_ng);

            bTemp = false;
            found = currConfigs.TryGetValue("ok_need_save", out stemp) && bool.TryParse(stemp, out bTemp);
            if (found)
            {
                Cfg.save_ok = bTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.save_ok" + "," + "ok_need_save");
            }
            AppLog.Info("保存OK小图," + "save_ok" + ":" + Cfg.save_ok);

            iTemp = 1;
            found = currConfigs.TryGetValue("ok_save_count", out stemp) && int.TryParse(stemp, out iTemp);
            if (found)
            {
                Cfg.save_ok_count = iTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.save_ok_count" + "," + "ok_save_count");
            }
            AppLog.Info("保存OK小图数量," + "save_ok_count" + ":" + Cfg.save_ok_count);

            double dTemp;
            dTemp = 0;
            found = currConfigs.TryGetValue("center_x", out stemp) && double.TryParse(stemp, out dTemp);
            if (found)
            {
                Cfg.CenterX = dTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.CenterX" + "," + "center_x");
            }
            AppLog.Info("载台中心点," + "center_x" + ":" + Cfg.CenterX);


            dTemp = 0;
            found = currConfigs.TryGetValue("center_y", out stemp) && double.TryParse(stemp, out dTemp);
            if (found)
            {
                Cfg.CenterY = dTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.CenterY" + "," + "center_y");
            }
            AppLog.Info("载台中心点," + "center_y" + ":" + Cfg.CenterY);


            // Thread count from the service, again left unchanged when the key is missing or not
            // an integer.
            iTemp = 12;
            found = currConfigs.TryGetValue("proc_thread_count", out stemp) && int.TryParse(stemp, out iTemp);
            if (found)
            {
                Cfg.procThreadCount = iTemp;
            }
            else
            {
                AppLog.Error("获取远程数据失败：" + "AppCfg.Cfg.procThreadCount" + "," + "proc_thread_count");
            }
            AppLog.Info("处理线程数," + "procThreadCount" + ":" + Cfg.procThreadCount);

            //从服务器读取数据也要区分下isHost
            var result = PlatformSocketHandler.GetAllMaterial(PlatformSocketClient.Instance, true);
            // With readAll the product list is cleared so it ends up holding exactly the remote
            // products that loaded; without it the list is kept and only the set product is
            // replaced or added.
            if (result.IsSuccess)
            {

                if (readAll)
                { //在线模式需要获取所有料型参数
                    instance.CfgInfo.products.Clear();
                }


                foreach (var mTypeBuf in result.Datas)
                {

                    string model = mTypeBuf.MaterialName;
                    string materialID = mTypeBuf.MaterialId;   //物料id是外键

                    // A failed parameter request leaves mParamConfig empty, so the AiId check
                    // below skips the material.
                    var mParamResult = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID, true);
                    Dictionary<string, string> mParamConfig = new Dictionary<string, string>();
                    if (mParamResult.IsSuccess)
                    {
                        foreach (var item in mParamResult.Datas)
                        {
                            if (!mParamConfig.ContainsKey(item.ParamName))
                            {
                                mParamConfig.Add(item.ParamName, item.ParamValue);
                            }
                        }

                    }

                    int id = 1;
                    int aiId;
                    // AiId in the material parameters is the product id used for folders and
                    // lookups. A material without an integer AiId is skipped.
                    if (!(mParamConfig.TryGetValue("AiId", out stemp) && int.TryParse(stemp, out aiId)))
                    {
                        AppLog.Error($"未能成功获取AiId，model:{model},materialID:{materialID}");
                        continue;
                    }
                    id = aiId;

                    // In this mode currrentProductID is set to setProductID on every pass, before
                    // the id check, and only the material whose AiId equals setProductID is
                    // loaded.
                    if (!readAll)
                    {
                        Cfg.currrentProductID = Cfg.setProductID;//用来进行切型状态标记，黑白文件夹所在
                        if (id != Cfg.setProductID)
                        {
                            AppLog.Info("在线模式切换料型,循环到不是当前在检料型，继续循环其他料型！id = " + id);
                            continue;
                        }
                    }


                    bool files_exist = false;
                    ResponseData<BlobConfigurationBuf> productXmlResult = null;
                    // Non-host mode uses the folder base/id/, creates it, and writes the
                    // downloaded product.xml there. Host mode reads from
                    // base/AlgorithmConfig/materialID/ and writes nothing, so that folder must
                    // already hold the file.
                    string targetPath = baseDirectory + id + "/";

                    if (!isHost)
                    {
                        if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);
                    }
                    else //是主机模式
                    {
                        targetPath = Path.Combine(baseDirectory, "AlgorithmConfig", materialID) + "/";
                    }

                    //then get product.xml from blob .
                    productXmlResult = PlatformSocketHandler.GetBlobConfigByName(PlatformSocketClient.Instance, materialID, "product.xml", "");
                    // The file counts as present only when the request succeeded, returned at
                    // least one item, and the first item has non-empty content.
                    files_exist = productXmlResult.IsSuccess && productXmlResult.Datas.Count > 0 && productXmlResult.Datas[0].Content.ToByteArray().ToArray().Length != 0;
                    if (files_exist)
                        if (!isHost)
                        {
                            AppLog.Info("product.xml,序列化byte数组到本地文件!");
                            ByteToFile(targetPath + "product.xml", productXmlResult.Datas[0].Content.ToByteArray().ToArray());
                        }

                    if (files_exist) //上传你没给文件，也会存在，但是大小为0字节
                    {
                        // As in the local loader, the finally block reads the file again after
                        // either outcome, and a throw there ends the whole load in ReadCfg's
                        // catch. CheckDefectType gets a path relative to the working directory and
                        // only writes to the console.
                        ProductInfo one = null;
                        try
                        {
                            one = APSerializer.XmlDeserialize<ProductInfo>(targetPath + "product.xml");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                            CheckDefectType(id + "/product.xml");
                        }
                        finally
                        {
                            one = APSerializer.XmlDeserialize<ProductInfo>(targetPath + "product.xml");
                        }
                        // Identity fields always come from the service and the folder, not from
                        // the file's contents.
                        one.id = id;
                        one.materialID = materialID;
                        one.xmlName = targetPath + "product.xml";
                        one.model = model;
                        if (one.Positions.Count == 0)
                        {
                            PositionInfo pos = new PositionInfo();
                            pos.id = 1;
                            pos.ShmWidth = one.ShmWidth;
                            pos.ShmHeight = one.ShmHeight;
                            pos.Regions = one.Regions;
                            pos.IsReduceSave = one.IsReduceSave;
                            one.Positions.Add(pos);
                        }
                        AppLog.Debug("id:" + one.id + ",materialID:" + one.materialID);


                        //加载NG缺陷配置
                        var ngTemplateResult = PlatformSocketHandler.GetNgTemplateByMaterialId(PlatformSocketClient.Instance, materialID, true);
                        // Only the first template linked to the material is used. Its items are
                        // merged into NGClasses by ItemNo: an existing class gets the name, colour
                        // and report number; a new number is appended.
                        if (ngTemplateResult.IsSuccess)
                        {
                            if (ngTemplateResult.Datas.Count() > 0)
                            {

                                string templateId = ngTemplateResult.Datas[0].TemplateId;
                                var ngResult = PlatformSocketHandler.GetNgTemplateByTemplateId(PlatformSocketClient.Instance, templateId, true);
                                if (ngResult.IsSuccess)
                                {
                                    List<NgTemplateItemBuf> buf = ngResult.Datas;
                                    foreach (var item in buf)
                                    {
                                        DefectClass d = new DefectClass();
                                        d.Color = item.ItemDisplayColor;
                                        d.DefectName = item.ItemName;
                                        d.ID = item.ItemNo;
                                        d.ReportID = item.ReportNum.ToString();
                                        DefectClass existing = one.GetDefectByID(d.ID);

                                        if (existing == null)
                                            one.NGClasses.Add(d);
                                        else
                                        {
                                            existing.DefectName = d.DefectName;
                                            existing.Color = d.Color;
                                            existing.ReportID = d.ReportID;
                                        }

                                    }
                                    // Removes classes whose name is not in the template and every
                                    // later copy of a name. RemoveAt shifts the next item into
                                    // index i, which the loop then skips, so passes repeat until
                                    // one removes nothing. Example: [A,B,A,X] with template {A,B}:
                                    // pass one drops the second A, giving [A,B,X]; pass two drops
                                    // X; pass three removes nothing and ends.
                                    while (true)
                                    {
                                        bool equal = true;
                                        for (int i = 0; i < one.NGClasses.Count; i++)
                                        {
                                            bool exist = false;
                                            foreach (var item in buf)
                                            {
                                                if (item.ItemName == one.NGClasses[i].DefectName)
                                                {
                                                    exist = true;
                                                    break;
                                                }
                                            }
                                            bool repeat = false;
                                            for (int j = 0; j < i; j++)
                                            {
                                                if (one.NGClasses[i].DefectName == one.NGClasses[j].DefectName)
                                                {
                                                    repeat = true;

                                                }
                                            }
                                            // The non-short-circuit | gives the same result as ||
                                            // here; both flags are already computed.
                                            if (!exist | repeat)
                                            {
                                                one.NGClasses.RemoveAt(i);
                                                equal = false;
                                            }
                                        }
                                        if (equal) break;
                                    }


                                }
                            }
                            else
                            {
                                // With no templates the classes from product.xml stay unchanged; a
                                // failed template request is not logged at all.
                                AppLog.Error("未成功读到NG模板，缺陷类别无法更新");
                            }
                        }


                        // Material-level parameters are the fallback for every per-station value
                        // below. materialConfigResult's success flag is not checked before its Datas is read.
                        var materialConfigResult = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "", true);

                        // These material-level values are the fallback for each missing station
                        // key. Duplicate names keep their first value.
                        var databaseConfigs = new Dictionary<string, string>();//
                        foreach (var item in materialConfigResult.Datas)
                        {
                            if (!databaseConfigs.ContainsKey(item.ParamName))
                            {
                                databaseConfigs.Add(item.ParamName, item.ParamValue);
                            }
                        }
                        //加载position层级参数
                        foreach (var pos in one.Positions)
                        {
                            // Each position has its own set keyed "Pos" plus its id. If this
                            // request fails, the whole block is skipped and the position keeps its
                            // values from product.xml; the padding below still runs.
                            var posConfigResult = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "Pos" + pos.id, true);
                            if (posConfigResult.IsSuccess)
                            {
                                var posConfigs = new Dictionary<string, string>();//操作前的最后参数
                                foreach (var item in posConfigResult.Datas)
                                {
                                    if (!posConfigs.ContainsKey(item.ParamName))
                                    {
                                        posConfigs.Add(item.ParamName, item.ParamValue);
                                    }
                                }


                                // Lookup order is station, then material, then the literal
                                // default. A failed TryParse sets the out value to 0, so a present
                                // but non-numeric value yields 0, not 3. Example: station "x" and
                                // no material key gives ChannelCount 0.
                                int imageChannels = 3;
                                found = posConfigs.TryGetValue("image_channels", out stemp) && int.TryParse(stemp, out imageChannels);

                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("image_channels", out stemp) && int.TryParse(stemp, out imageChannels);

                                }

                                pos.ChannelCount = imageChannels;

                                AppLog.Debug("Pos" + pos.id + "," + "ChannelCount" + ":" + pos.ChannelCount);

                                // Same station-then-material order; a non-boolean text at the
                                // station level leaves useAi false unless the material level
                                // parses.
                                bool useAi = false;
                                found = posConfigs.TryGetValue("use_ai", out stemp) && bool.TryParse(stemp, out useAi);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("use_ai", out stemp) && bool.TryParse(stemp, out useAi);
                                }
                                pos.UseAI = useAi;
                                AppLog.Debug("Pos" + pos.id + "," + "UseAI" + ":" + pos.UseAI);


                                string imageFormat = "byte";
                                // TryGetValue on a missing key sets imageFormat to null, so
                                // ImageType becomes null when neither level has image_format.
                                found = posConfigs.TryGetValue("image_format", out imageFormat);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("image_format", out imageFormat);
                                }
                                pos.ImageType = imageFormat;
                                AppLog.Debug("Pos" + pos.id + "," + "ImageType" + ":" + pos.ImageType);

                                bool grayEnable = false;
                                found = posConfigs.TryGetValue("gray_enable", out stemp) && bool.TryParse(stemp, out grayEnable);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("gray_enable", out stemp) && bool.TryParse(stemp, out grayEnable);
                                }
                                pos.GrayEnable = grayEnable;
                                AppLog.Debug("Pos" + pos.id + "," + "GrayEnable" + ":" + pos.GrayEnable);

                                //加载位置节点参数

                                bool saveLastChannel = false;
                                found = posConfigs.TryGetValue("station_save_last_channel", out stemp) && bool.TryParse(stemp, out saveLastChannel);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "：" + "station_save_last_channel" + "节点！");
                                    found = databaseConfigs.TryGetValue("station_save_last_channel", out stemp) && bool.TryParse(stemp, out saveLastChannel);

                                }
                                pos.saveLastChannel = saveLastChannel;
                                AppLog.Debug("Pos" + pos.id + "," + "saveLastChannel" + ":" + pos.saveLastChannel);

                                // ShmSize is always assigned: the parsed value from either level,
                                // the preset if both keys are missing, or 0 after a failed parse.
                                int shmSize = 30000000;
                                found = posConfigs.TryGetValue("shm_size", out stemp) && int.TryParse(stemp, out shmSize);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("shm_size", out stemp) && int.TryParse(stemp, out shmSize);

                                }

                                pos.ShmSize = shmSize;
                                AppLog.Debug("Pos" + pos.id + "," + "ShmSize" + ":" + pos.ShmSize);


                                int sbWidthDown = 1;
                                found = posConfigs.TryGetValue("space_width_threshold_sb_down", out stemp) && int.TryParse(stemp, out sbWidthDown);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("space_width_threshold_sb_down", out stemp) && int.TryParse(stemp, out sbWidthDown);

                                }

                                pos.WaferSBWidthDown = sbWidthDown;
                                AppLog.Debug("Pos" + pos.id + "," + " WaferSBWidthDown" + ":" + pos.WaferSBWidthDown);

                                int sbHeightDown = 1;
                                found = posConfigs.TryGetValue("space_height_threshold_sb_down", out stemp) && int.TryParse(stemp, out sbHeightDown);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("space_height_threshold_sb_down", out stemp) && int.TryParse(stemp, out sbHeightDown);

                                }

                                pos.WaferSBHeightDown = sbHeightDown;
                                AppLog.Debug("Pos" + pos.id + "," + " WaferSBHeightDown" + ":" + pos.WaferSBHeightDown);

                                // Crop size is read width first and applied only when a level
                                // parsed. Example: "(640,480)" gives CropWidth 640 and CropHeight
                                // 480; otherwise the values from product.xml stay.
                                int[] cropSize = new int[2] { 0, 0 };
                                found = posConfigs.TryGetValue("img_crop_size", out stemp) && GetIntArray(stemp, out cropSize);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("img_crop_size", out stemp) && GetIntArray(stemp, out cropSize);

                                }

                                if (found)
                                {
                                    pos.CropWidth = cropSize[0];
                                    pos.CropHeight = cropSize[1];
                                }

                                AppLog.Debug("Pos" + pos.id + "," + "CropWidth" + ":" + pos.CropWidth);
                                AppLog.Debug("Pos" + pos.id + "," + "CropHeight" + ":" + pos.CropHeight);

                                int[] shmImageSize = new int[3] { 0, 0, 0 };
                                found = posConfigs.TryGetValue("shm_image_size", out stemp) && GetIntArray(stemp, out shmImageSize);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("shm_image_size", out stemp) && GetIntArray(stemp, out shmImageSize);

                                }

                                // GetIntArray returns as many entries as the string has, so
                                // "(2048,4096)" sets the size and keeps the channel count.
                                if (found)
                                {
                                    // Height comes first in this key. Example: "(2048,4096,3)"
                                    // gives ShmHeight 2048, ShmWidth 4096 and ImageChannelCount 3.
                                    pos.ShmWidth = shmImageSize[1];
                                    pos.ShmHeight = shmImageSize[0];

                                    if (shmImageSize.Length > 2) pos.ImageChannelCount = shmImageSize[2];//放这不合理.

                                }

                                AppLog.Debug("Pos" + pos.id + "," + "ShmWidth" + ":" + pos.ShmWidth);
                                AppLog.Debug("Pos" + pos.id + "," + "ShmHeight" + ":" + pos.ShmHeight);
                                AppLog.Debug("Pos" + pos.id + "," + "ImageChannelCount" + ":" + pos.ImageChannelCount);


                                // Unlike shm_image_size, img_size is width first: "(5000,3000)"
                                // gives WaferWidth 5000 and WaferHeight 3000. SaveCfg writes it
                                // back in the same order.
                                int[] waferSize = new int[2] { 0, 0 };
                                found = posConfigs.TryGetValue("img_size", out stemp) && GetIntArray(stemp, out waferSize);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("img_size", out stemp) && GetIntArray(stemp, out waferSize);

                                }

                                if (found)
                                {
                                    pos.WaferWidth = waferSize[0];
                                    pos.WaferHeight = waferSize[1];

                                }

                                AppLog.Debug("Pos" + pos.id + "," + "WaferWidth" + ":" + pos.WaferWidth);
                                AppLog.Debug("Pos" + pos.id + "," + "WaferHeight" + ":" + pos.WaferHeight);

                                int distanceX = 1;
                                // foundDistanceX is not used after this, so DistanceX is set to the default
                                // or the parsed value in every case.
                                bool foundDistanceX = posConfigs.TryGetValue("dist_two_leds_w", out stemp) && int.TryParse(stemp, out distanceX);
                                if (!foundDistanceX)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    foundDistanceX = databaseConfigs.TryGetValue("dist_two_leds_w", out stemp) && int.TryParse(stemp, out distanceX);

                                }


                                pos.DistanceX = distanceX;

                                int distanceY = 1;
                                found = posConfigs.TryGetValue("dist_two_leds_h", out stemp) && int.TryParse(stemp, out distanceY);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("dist_two_leds_h", out stemp) && int.TryParse(stemp, out distanceY);

                                }

                                pos.DistanceY = distanceY;

                                AppLog.Debug("Pos" + pos.id + "," + "DistanceX" + ":" + pos.DistanceX);
                                AppLog.Debug("Pos" + pos.id + "," + "DistanceY" + ":" + pos.DistanceY);


                                // Overlaps follow the same pattern and are always assigned, with 1
                                // as the value when both levels lack the key.
                                int overlapWidth = 1;
                                found = posConfigs.TryGetValue("overlap_w", out stemp) && int.TryParse(stemp, out overlapWidth);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("overlap_w", out stemp) && int.TryParse(stemp, out overlapWidth);

                                }
                                pos.OverlapWidth = overlapWidth;

                                int overlapHeight = 1;
                                found = posConfigs.TryGetValue("overlap_h", out stemp) && int.TryParse(stemp, out overlapHeight);
                                if (!found)
                                {
                                    AppLog.Error("无Pos" + pos.id + "节点！");
                                    found = databaseConfigs.TryGetValue("overlap_h", out stemp) && int.TryParse(stemp, out overlapHeight);

                                }
                                pos.OverlapHeight = overlapHeight;

                                AppLog.Debug("Pos" + pos.id + "," + "OverlapWidth" + ":" + pos.OverlapWidth);
                                AppLog.Debug("Pos" + pos.id + "," + "OverlapHeight" + ":" + pos.OverlapHeight);

                            }




                            //确保通道数量>region数量
                            for (int i = pos.MulRegions.Count; i < pos.ChannelCount; i++)
                                pos.MulRegions.Add(new ChannelDefectInfo());

                            // Runs after the NG merge because GetNGClassName reads the merged
                            // NGClasses. Each channel's blob defects take the channel id as
                            // baseRegion; a stored thresholdup3 of 250 or thresholddown3 of 5
                            // becomes -1; and each colorPlus list gets one entry when empty. This
                            // loop runs over MulRegions after they have been padded to
                            // ChannelCount.
                            foreach (ChannelDefectInfo d in pos.MulRegions)
                            {
                                d.AbsBlobDefect1.baseRegion = d.id;
                                d.AbsBlobDefect1.defectClass = one.GetNGClassName(d.AbsBlobDefect1.defectID);
                                if (d.AbsBlobDefect1.thresholdup3 == 250) d.AbsBlobDefect1.thresholdup3 = -1;
                                if (d.AbsBlobDefect1.thresholddown3 == 5) d.AbsBlobDefect1.thresholddown3 = -1;
                                if (d.AbsBlobDefect1.colorPlus.Count == 0) d.AbsBlobDefect1.colorPlus.Add(new ColorPlus());
                                d.AbsBlobDefect2.baseRegion = d.id;
                                d.AbsBlobDefect2.defectClass = one.GetNGClassName(d.AbsBlobDefect2.defectID);
                                if (d.AbsBlobDefect2.thresholdup3 == 250) d.AbsBlobDefect2.thresholdup3 = -1;
                                if (d.AbsBlobDefect2.thresholddown3 == 5) d.AbsBlobDefect2.thresholddown3 = -1;
                                if (d.AbsBlobDefect2.colorPlus.Count == 0) d.AbsBlobDefect2.colorPlus.Add(new ColorPlus());

                                d.ScratchesDefect.defectClass = one.GetNGClassName(d.ScratchesDefect.defectID);
                                d.FFTDefect.defectClass = one.GetNGClassName(d.FFTDefect.defectID);


                            }

                            // Pads the region model pose lists up to ChannelCount: the multi-model
                            // lists with MulShapeModel set, the single-model lists otherwise.
                            for (int i = pos.MulShapeModel ? pos.MulRegionModelRows.Count : pos.RegionModelRows.Count; i < pos.ChannelCount; i++)
                            {
                                // Each padded entry in a multi-model list is a one-element list
                                // holding 0; single-model lists get a plain 0.
                                List<double> pFloats = new List<double>();
                                pFloats.Add(0);
                                if (pos.MulShapeModel) pos.MulRegionModelRows.Add(pFloats);else pos.RegionModelRows.Add(0);
                            }
                            for (int i = pos.MulShapeModel ? pos.MulRegionModelCols.Count : pos.RegionModelCols.Count; i < pos.ChannelCount; i++)
                            {
                                List<double> pFloats = new List<double>();
                                pFloats.Add(0);
                                if (pos.MulShapeModel) pos.MulRegionModelCols.Add(pFloats); else pos.RegionModelCols.Add(0);
                            }
                            for (int i = pos.MulShapeModel ? pos.MulRegionModelAngles.Count : pos.RegionModelAngles.Count; i < pos.ChannelCount; i++)
                            {
                                List<double> pFloats = new List<double>();
                                pFloats.Add(0);
                                if (pos.MulShapeModel) pos.MulRegionModelAngles.Add(pFloats); else pos.RegionModelAngles.Add(0);
                            }
                            // Model poses are padded with 0 and search scores with 70, so every
                            // list has at least ChannelCount entries; existing values are kept.
                            for (int i = pos.ModelRows.Count; i < pos.ChannelCount; i++)
                            {
                                pos.ModelRows.Add(0);
                            }
                            for (int i = pos.ModelCols.Count; i < pos.ChannelCount; i++)
                                pos.ModelCols.Add(0);
                            for (int i = pos.ModelAngles.Count; i < pos.ChannelCount; i++)
                                pos.ModelAngles.Add(0);
                            for (int i = pos.SerchScores.Count; i < pos.ChannelCount; i++)
                                pos.SerchScores.Add(70); //初始值不能过低。
                            if (pos.SerchScores.Count < pos.ChannelCount)
                            {

                                for (int i = pos.SerchScores.Count; i < pos.ChannelCount; i++)
                                    pos.SerchScores.Add(70);
                            }
                        }




                        // With readAll the list was cleared, so appending gives one entry per
                        // loaded material. Otherwise the product with the same id is replaced at
                        // its index, keeping list order, or appended when absent.
                        if (readAll)
                        {
                            instance.CfgInfo.products.Add(one);//意味着1个仅加载当前料型信息的界面会坏掉
                        }
                        else
                        {
                            ProductInfo p = instance.CfgInfo.GetProduct(id);//意味着1个仅加载当前料型信息的界面会坏掉
                            if (p != null)
                                instance.CfgInfo.products[instance.CfgInfo.products.IndexOf(p)] = one;
                            else
                                instance.CfgInfo.products.Add(one);//为了兼容仅加载当前料型信息的界面
                        }

                        AppLog.Info("成功读取到料型：" + one.id);
                    }
                    else
                    {
                        //方案include model not exist incase its 0 size files case....

                        AppLog.Error("未能成功读取到料型的product.xml文件,id:" + id + ",model:" + model + ",materialID:" + materialID);

                    }
                }
                // Materials skipped for a missing AiId or product.xml do not change the true
                // result.
                return true;
            }
            else
            {

                msg = "读取数据库所有料型参数出错：" + result.ErrorMsg;
                Logger.LogError(msg, null);
                return false;
            }

        }

        /// <summary>
        /// Uploads the local files of every loaded product whose material has an AiId parameter;
        /// the value itself is not compared with the product id. product.xml goes from base/id/,
        /// and each position folder's files go by extension with the position name as tag; tif maps
        /// to category "region" and only train.png is sent as "train". Upload results are ignored
        /// and success is never set false, so the method returns true unless something throws.
        /// </summary>
        private bool UpdateDatas()
        {
            bool success = true;
            #region ~~~~~~~~~~~~~~~~1.更新配方文件和料型模板文件~~~~~~~~~~~~~~~~
            foreach (var item in instance.CfgInfo.products)
            {
                string materialID = item.materialID;

                var matResult = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID, true).Datas;

                var mat = matResult.FirstOrDefault(i => i.ParamName == "AiId");
                if (mat != null)
                {

                    string targetPath = baseDirectory + item.id + "/";
                    if (!Directory.Exists(targetPath))
                    {
                        // Products without a local folder are passed over without logging.
                        continue;
                    }

                    DirectoryInfo di = new DirectoryInfo(targetPath);
                    FileInfo[] files = di.GetFiles();
                    AppLog.Debug("推送本地文件至远程服务:.product.xml");
                    foreach (var file in files.Where(i => i.Name == "product.xml"))
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                    }
                    foreach (var pos in item.Positions)
                    {
                        string sPos = "Pos" + pos.id;
                        targetPath = baseDirectory + item.id + "/" + sPos + "/";
                        if (!Directory.Exists(targetPath))
                        {
                            continue;
                        }

                        di = new DirectoryInfo(targetPath);
                        files = di.GetFiles();
                        AppLog.Debug("推送本地文件至远程服务:.hobj");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".hobj")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "hobj", materialID, "hobj", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.tif");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".tif")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "tif", materialID, "region", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.png");
                        foreach (var file in files.Where(i => i.Name == "train.png"))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "train.png", "png", materialID, "train", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.shm");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".shm")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "shm", materialID, "shm", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.bmp");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".bmp")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "bmp", materialID, "bmp", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.trt");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".trt")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "trt", materialID, "trt", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.yaml");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".yaml")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "yaml", materialID, "yaml", FileToByte(file.FullName), sPos);
                        }
                        AppLog.Debug("推送本地文件至远程服务:.dfm");
                        foreach (var file in files.Where(i => i.Name.EndsWith(".dfm")))
                        {
                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "dfm", materialID, "dfm", FileToByte(file.FullName), sPos);
                        }
                    }
                }
            }
            #endregion
            return success;
        }

        public void InitFileTime() //对当前料型文件记录一些修改时间
        {
            // GetProduct is expected to find setProductID. ReadCfg ensures this by falling back to
            // currrentProductID; with no such product only product.xml's time is recorded.
            int id = instance.CfgInfo.setProductID;
            // Clearing first lets the method run again after each commit without duplicate-key
            // errors from Add, and limits tracking to the set product.
            fileLastTime.Clear();

            ProductInfo one = instance.CfgInfo.GetProduct(id);
            string targetPath = baseDirectory + "/" + id + "/";
            string file = targetPath + "product.xml";
            FileInfo productXmlInfo = new FileInfo(file);
            // product.xml's time is recorded even when the product is not loaded; FileInfo does
            // not throw for a missing file here.
            fileLastTime.Add(file, productXmlInfo.LastWriteTime);
            if (one == null) return;

            foreach (var pos in one.Positions)
            {
                string sPos = "Pos" + pos.id;
                // Keys are full paths built as base/id/PosN/, the same form SaveCfg reads back
                // with file.FullName, so the lookups there match.
                targetPath = baseDirectory + one.id + "/" + sPos + "/";
                if (!Directory.Exists(targetPath))
                {
                    continue;
                }

                DirectoryInfo di = new DirectoryInfo(targetPath);
                FileInfo[] files = di.GetFiles();
                //遍历文件列表文件
                foreach (var fileI in files)
                {

                    fileLastTime.Add(fileI.FullName, fileI.LastWriteTime); //保存所有文件最后的修改时间
                }
            }
        }

        //主机版无此功能
        public bool SaveCfg(bool commit = false, bool commitAll = false)
        {
            // Writes appconfig.xml and every product to its xmlName. With commit, the product
            // whose id equals setProductID is also uploaded: product.xml always, and position
            // files either all (commitAll) or only those new or newer than in fileLastTime. Any
            // exception makes the result false, and files already written or uploaded stay so.
            bool success = true;
            try
            {
                AppLog.Debug("序列化本地文件:"+AppConfigFile);
                APSerializer.XmlSerialize<AppCfgInfo>(instance.CfgInfo, AppConfigFile);
                foreach (ProductInfo one in instance.CfgInfo.products)
                {
                    AppLog.Debug($"序列化本地文件product.xml。id:{one.id},model:{one.model},materialID:{one.materialID}");
                    APSerializer.XmlSerialize<ProductInfo>(one, one.xmlName);
                    foreach (PositionInfo p in one.Positions)
                    {
                        //每次串行化后因为内存释放，所以读取彩色算法参数列表为0，所以这里自动添加1个
                        foreach (ChannelDefectInfo d in p.MulRegions)
                        {
                            if (d.AbsBlobDefect1.colorPlus.Count == 0) d.AbsBlobDefect1.colorPlus.Add(new ColorPlus());
                            if (d.AbsBlobDefect2.colorPlus.Count == 0) d.AbsBlobDefect2.colorPlus.Add(new ColorPlus());
                            if (d.AbsBlobDefect3.colorPlus.Count == 0) d.AbsBlobDefect3.colorPlus.Add(new ColorPlus());

                        }
                    }
                    // The non-short-circuit & still needs both parts; commit false means nothing
                    // is uploaded and only local files are written.
                    if (one.id == AppCfg.Cfg.setProductID & commit)
                    {
                        string materialID = one.materialID;
                        // Starts the client here too when no earlier call has, without waiting for
                        // it to connect.
                        if (isFirst)
                        {
                            //开启socket连接数据库
                            PlatformSocketClient.Instance.Init("AOIAlgorithm");
                            PlatformSocketHandler.milliseconds = 15000;
                            Thread initThread = new Thread(() => PlatformSocketClient.Instance.Start()) { IsBackground = true };
                            initThread.Start();
                            isFirst = false;
                        }
                        foreach (PositionInfo p in one.Positions)
                        {
                            var posConfigResult = PlatformSocketHandler.GetConfigurationByObjValue(PlatformSocketClient.Instance, materialID, "Pos" + p.id, true);
                            if (posConfigResult.IsSuccess&&posConfigResult.Datas.Count>0)
                            {
                                List<ConfigurationBuf> datas = posConfigResult.Datas;
                                var imgChInfo = datas.FirstOrDefault(t => t.ParamName == "image_channels");
                                if (imgChInfo != null)
                                    imgChInfo.ParamValue = p.ChannelCount.ToString();
                                var wferSizetInfo = datas.FirstOrDefault(t => t.ParamName == "img_size");
                                if (wferSizetInfo != null)
                                    wferSizetInfo.ParamValue = "("+p.WaferWidth+","+p.WaferHeight + ")";
                                var x5mmInfo = datas.FirstOrDefault(t => t.ParamName == "dist_two_leds_w");
                                if (x5mmInfo != null)
                                    x5mmInfo.ParamValue = p.DistanceX.ToString();
                                var y5mmInfo = datas.FirstOrDefault(t => t.ParamName == "dist_two_leds_h");
                                if (y5mmInfo != null)
                                    y5mmInfo.ParamValue = p.DistanceY.ToString();

                            }
                            }
                            // This part runs once per committed product, after the position loop.
                            // Its continue moves to the next product, skipping InitFileTime, when
                            // the product folder is missing.
                            var mTypeResult = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID, true);

                            var mTypeInfo = mTypeResult.Datas.FirstOrDefault(i => i.ParamName == "AiId");
                            if (mTypeInfo != null)
                            {

                                string targetPath = baseDirectory + one.id + "/";
                                if (!Directory.Exists(targetPath))
                                {
                                    continue;
                                }

                                DirectoryInfo di = new DirectoryInfo(targetPath);
                                FileInfo[] files = di.GetFiles();
                                AppLog.Debug("推送本地文件至远程服务:.product.xml");
                                foreach (var file in files.Where(i => i.Name == "product.xml"))
                                {
                                    var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                                }
                                foreach (var pos in one.Positions)
                                {
                                    string sPos = "Pos" + pos.id;
                                    targetPath = baseDirectory + one.id + "/" + sPos + "/";
                                    if (!Directory.Exists(targetPath))
                                    {
                                        continue;
                                    }

                                    di = new DirectoryInfo(targetPath);
                                    files = di.GetFiles();

                                    // Example: a file recorded at 10:00:00 and now at 10:00:05
                                    // differs by 5000 ms and is uploaded; an equal time is
                                    // skipped; a file not in fileLastTime counts as new and is
                                    // uploaded. commitAll uploads every file regardless.
                                    foreach (var file in files)
                                    {
                                        DateTime nowTime = file.LastWriteTime; //如果本地文件时间比较大
                                        if (!commitAll) {
                                            if (fileLastTime.TryGetValue(file.FullName, out DateTime lastTime))//存在时
                                            {
                                                if ((nowTime - lastTime).TotalMilliseconds > 0) //如果本地文件时间比较大
                                                {
                                                    string ext = Path.GetExtension(file.Name); //获取文件类型
                                                    // Path.GetExtension returns the extension with its
                                                    // dot (".hobj"); the type and category sent are the
                                                    // extension without it ("hobj").
                                                    var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, ext.TrimStart('.'), materialID, ext.TrimStart('.'), FileToByte(file.FullName), sPos); //不要覆盖.hobj
                                                    AppLog.Debug("上传文件:" + file.Name + sPos);
                                                }

                                            }
                                            else //不存在时
                                            {
                                                string ext = Path.GetExtension(file.Name); //获取文件类型
                                                var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, ext.TrimStart('.'), materialID, ext.TrimStart('.'), FileToByte(file.FullName), sPos); //不要覆盖.hobj
                                                AppLog.Debug("上传文件:" + file.Name + sPos);
                                            }
                                        }
                                        else
                                        {
                                            string ext = Path.GetExtension(file.Name); //获取文件类型
                                            var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, ext.TrimStart('.'), materialID, ext.TrimStart('.'), FileToByte(file.FullName), sPos); //不要覆盖.hobj
                                            AppLog.Debug("上传文件:" + file.Name + sPos);
                                        }
                                    }
                                }
                                // Records the new times, so the next commit only sends files
                                // changed after this one.
                                InitFileTime();
                            }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                AppLog.Error("SaveCfg Error:" + e.ToString());
            }
            return success;
        }


        //全部上传，不按照修改时间上传，所以从左到右按顺序DNN算法不会出错，修改顺序无所谓前后同时上传
        public bool CommitAll()
        {
            // Uploads every remote material's local files, in the flat layout and without
            // comparing write times. For each material with an integer AiId it reads
            // base/id/product.xml, sets the identity fields, adds a default position if needed,
            // writes the file back, then uploads product.xml and every file in each PosN folder. A
            // lost connection only sets success false; the loop still runs. Duplicate AiIds after
            // the first and folders without product.xml are logged and skipped.
            bool success = true;
            try
            {
                if (isFirst)
                {
                    //开启socket连接数据库
                    PlatformSocketClient.Instance.Init("AOIAlgorithm");
                    PlatformSocketHandler.milliseconds = 15000;
                    Thread initThread = new Thread(() => PlatformSocketClient.Instance.Start()) { IsBackground = true };
                    initThread.Start();
                    isFirst = false;
                }
                if (PlatformSocketClient.Instance.Client.IsConnected == false)
                {
                    AppLog.Error("数据库Socket服务器未成功连接!");
                    success = false;
                }
                List<int> alreadyCommitModel = new List<int>();
                var result = PlatformSocketHandler.GetAllMaterial(PlatformSocketClient.Instance, true);

                // An empty or failed material list does nothing and leaves success as already set.
                if (result.IsSuccess && result.Datas != null && result.Datas.Count > 0)
                {
                    //读取所有料型配方
                    foreach (var mTypeBuf in result.Datas)
                    {
                        string model = mTypeBuf.MaterialName;
                        string materialID = mTypeBuf.MaterialId;

                        var mParamResult = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID, true);
                        Dictionary<string, string> mParamConfig = new Dictionary<string, string>();
                        if (mParamResult.IsSuccess)
                        {
                            foreach (var item in mParamResult.Datas)
                            {
                                if (!mParamConfig.ContainsKey(item.ParamName))
                                {
                                    mParamConfig.Add(item.ParamName, item.ParamValue);
                                }
                            }

                        }
                        int id = 79;
                        int aiId = 79;
                        bool found = mParamConfig.TryGetValue("AiId", out string stemp) && int.TryParse(stemp, out aiId);
                        if (found)
                        {
                            id = aiId;
                            if (alreadyCommitModel.Contains(id))
                            {
                                AppLog.Error($"检测到id重复，{id}已经被上传。model:{model},materialID:{materialID}");
                                continue;
                            }
                            string targetPath = baseDirectory + id + "/";
                            if (!File.Exists(targetPath + "product.xml"))
                            {
                                AppLog.Error("不存在文件:" + targetPath + "product.xml");
                                continue;
                            }
                            ProductInfo one = APSerializer.XmlDeserialize<ProductInfo>(targetPath + "product.xml");
                            one.id = id;
                            one.model = model;
                            one.materialID = materialID;

                            if (one.Positions.Count == 0)
                            {
                                PositionInfo pos = new PositionInfo();
                                pos.id = 1;
                                pos.ShmWidth = one.ShmWidth;
                                pos.ShmHeight = one.ShmHeight;
                                pos.Regions = one.Regions;
                                pos.IsReduceSave = one.IsReduceSave;
                                one.Positions.Add(pos);
                            }
                            // xmlName is not assigned in this method, so the write goes to
                            // whatever path the deserialized product carries.
                            APSerializer.XmlSerialize<ProductInfo>(one, one.xmlName);
                            //第一步确定需要修改的料型型号 Pos信息

                            targetPath = baseDirectory + one.id + "/";
                            if (!Directory.Exists(targetPath))
                            {
                                AppLog.Error("不存在文件夹:" + targetPath);
                                continue;
                            }

                            DirectoryInfo di = new DirectoryInfo(targetPath);
                            FileInfo[] files = di.GetFiles();
                            AppLog.Debug("推送本地文件至远程服务:.product.xml");
                            foreach (var file in files.Where(i => i.Name == "product.xml"))
                            {
                                var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                            }

                            //第二步确定需要  modelfile ngtemplate trt  修改的文件内容。
                            foreach (var pos in one.Positions)
                            {
                                string sPos = "Pos" + pos.id;
                                targetPath = baseDirectory + one.id + "/" + sPos + "/";
                                if (!Directory.Exists(targetPath))
                                {

                                    // Moves the flat layout into a position folder: when PosN is
                                    // missing it is created and the product folder's other files
                                    // are moved into it. Example: base/12/a.hobj with no Pos1
                                    // becomes base/12/Pos1/a.hobj before the upload.
                                    Directory.CreateDirectory(targetPath);
                                    var fileList = from file in files
                                                   where file.Name != "product.xml" //
                                                   select file;
                                    foreach (var file in fileList)
                                    {
                                        var newdir = Path.Combine(Path.GetDirectoryName(file.FullName), sPos, file.Name);
                                        file.MoveTo(newdir);
                                    }
                                }

                                di = new DirectoryInfo(targetPath);
                                FileInfo[] posFiles = di.GetFiles();
                                foreach (var file in posFiles)
                                {
                                    // Type and category are the extension without its dot, so
                                    // "a.hobj" is sent as "hobj"; a file with no extension sends
                                    // an empty type.
                                    string ext = Path.GetExtension(file.Name); //获取文件类型
                                    var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, ext.TrimStart('.'), materialID, ext.TrimStart('.'), FileToByte(file.FullName), sPos);
                                    AppLog.Debug("上传文件:" + file.Name);
                                }

                            }
                            // Recording the id here blocks a second material with the same AiId
                            // from uploading the same folder.
                            alreadyCommitModel.Add(id);

                        }
                        else
                        {
                            AppLog.Error($"未能成功获取AiId，model:{model},materialID:{materialID}");
                            success = false;
                        }
                    }
                }


            }
            catch (Exception eW)
            {
                success = false;
                AppLog.Error(eW.ToString());
            }
            return success;
        }

        /// <summary>
        /// Uploads files from a fixed local config folder for every material, using the AiId
        /// parameter's text directly as the folder name and an empty position tag. The first six
        /// file groups are sent with Parallel.ForEach over the shared client; trt, yaml, gmc and
        /// ncm go one at a time. Results are not checked and nothing is returned; a failed
        /// material-list request throws on Datas.
        /// </summary>
        public static void LoadData() //using这个方法会将所有型号的记录写到本地文件夹中，后续优化 在此基础上确保1个晶圆型号参数不会出错。 
        {
            string localPath = "D:/Project/config";

            List<MaterialTypeBuf> data = PlatformSocketHandler.GetAllMaterial(PlatformSocketClient.Instance, true).Datas;
            foreach (var mTypeBuf in data)
            {
                string materialID = mTypeBuf.MaterialId;
                List<MaterialParamBuf> mTypeResult = PlatformSocketHandler.GetMaterialParamByMaterialId(PlatformSocketClient.Instance, materialID, true).Datas;
                var mTypeInfo = mTypeResult.FirstOrDefault(i => i.ParamName == "AiId");
                if (mTypeInfo != null)
                {

                    string targetPath = Path.Combine(localPath, mTypeInfo.ParamValue);
                    if (!Directory.Exists(targetPath))
                    {
                        continue;
                    }

                    DirectoryInfo di = new DirectoryInfo(targetPath);
                    FileInfo[] files = di.GetFiles();
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith(".hobj")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "hobj", materialID, "hobj", FileToByte(file.FullName), "");
                    });
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith(".tif")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "tif", materialID, "region", FileToByte(file.FullName), "");
                    });
                    // The match uses EndsWith, so a file such as "old_train.png" is also sent,
                    // under the name "train.png".
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith("train.png")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "train.png", "png", materialID, "train", FileToByte(file.FullName), "");
                    });
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith(".shm")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "shm", materialID, "shm", FileToByte(file.FullName), "");
                    });
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith("product.xml")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, "product.xml", "xml", materialID, "ProductInfo", FileToByte(file.FullName), "");
                    });
                    Parallel.ForEach(files.Where(i => i.Name.EndsWith(".bmp")).AsParallel(), file =>
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "bmp", materialID, "bmp", FileToByte(file.FullName), "");
                    });
                    foreach (var file in files.Where(i => i.Name.EndsWith(".trt")))
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "trt", materialID, "trt", FileToByte(file.FullName), "");
                    }
                    foreach (var file in files.Where(i => i.Name.EndsWith(".yaml")))
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "yaml", materialID, "yaml", FileToByte(file.FullName), "");
                    }
                    foreach (var file in files.Where(i => i.Name.EndsWith(".gmc")))
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "gmc", materialID, "gmc", FileToByte(file.FullName), "");
                    }
                    foreach (var file in files.Where(i => i.Name.EndsWith(".ncm")))
                    {
                        var r = PlatformSocketHandler.AddOrUpdateBlobConfig(PlatformSocketClient.Instance, file.Name, "ncm", materialID, "ncm", FileToByte(file.FullName), "");
                    }
                }
            }
        }


        /// <summary>
        /// Must run before ExsitLed, which scans allTypeList. Exceptions from GetAllDalvarix reach
        /// the caller.
        /// </summary>
        private void GetAllTypeList()
        {
            instance.CfgInfo.allTypeList =GetAllDalvarix();
        }

        /// <summary>
        /// Linear scan that returns true at the first type whose AiId matches; an empty list gives
        /// false.
        /// </summary>
        private bool ExsitLed(int aiID)
        {
            bool ret = false;
            foreach (var item in instance.CfgInfo.allTypeList)
            {
                if (item.AiId == aiID)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads every xml file in Configurations/LEDTYPES, relative to the working directory,
        /// whose path does not contain "Template". The fields parsed into dalvarixType act as a
        /// check: a missing node or bad number or boolean throws, which ends the whole loop because
        /// the catch is outside it; the list gathered so far is returned. A missing folder gives an
        /// empty list.
        /// </summary>
        private List<DalvarixTypeConfigs> GetAllTypes()
        {
            List<DalvarixTypeConfigs> epiList = new List<DalvarixTypeConfigs>();
            try
            {
                string[] files = System.IO.Directory.GetFiles("Configurations/LEDTYPES", "*.xml");
                foreach (var file in files)
                {
                    if (file.Contains("Template")) //模板型号和其他型号可读取规则需要保持一致.
                        continue;
                    string xml = System.IO.File.ReadAllText(file);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xml);
                    XmlNode xn = xmlDoc.SelectSingleNode("DalvarixTypeConfigs");//获取DalvarixTypeConfigs节点的所有子节点
                    DalvarixType dalvarixType = new DalvarixType();
                    dalvarixType.AiId = int.Parse(xn.SelectSingleNode("AiId").InnerText);
                    dalvarixType.IsLightModeEnable1 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable1").InnerText);
                    dalvarixType.IsLightModeEnable2 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable2").InnerText);
                    dalvarixType.IsLightModeEnable3 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable3").InnerText);
                    dalvarixType.IsLightModeEnable4 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable4").InnerText);
                    dalvarixType.IsLightModeEnable5 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable5").InnerText);
                    DalvarixTypeConfigs ts = new DalvarixTypeConfigs();
                    ts = Xmlhelper.ReadSettings<DalvarixTypeConfigs>(file);
                    ts.filepath = file;
                    epiList.Add(ts);
                }
            }
            catch (Exception ex)
            {
                AppLog.Error("获取主程序所有晶圆型号信息失败：" + ex.ToString());
            }
            //返回所有的晶圆型号
            return epiList;
        }

        /// <summary>
        /// Same folder and checks as GetAllTypes but with the try inside the loop, so a bad file is
        /// logged and skipped while the rest still load. A missing folder is not caught and throws
        /// to the caller.
        /// </summary>
        private List<DalvarixType> GetAllDalvarix()
        {
            List<DalvarixType> epiList = new List<DalvarixType>();
            {
                string[] files = System.IO.Directory.GetFiles("Configurations/LEDTYPES", "*.xml");
                foreach (var file in files)
                {
                    if (file.Contains("Template")) //模板型号和其他型号可读取规则需要保持一致.
                        continue;
                    try
                    {
                        string xml = System.IO.File.ReadAllText(file);
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(xml);
                        XmlNode xn = xmlDoc.SelectSingleNode("DalvarixTypeConfigs");//获取DalvarixTypeConfigs节点的所有子节点
                        DalvarixType dalvarixType = new DalvarixType();
                        dalvarixType.AiId = int.Parse(xn.SelectSingleNode("AiId").InnerText);
                        dalvarixType.IsLightModeEnable1 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable1").InnerText);
                        dalvarixType.IsLightModeEnable2 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable2").InnerText);
                        dalvarixType.IsLightModeEnable3 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable3").InnerText);
                        dalvarixType.IsLightModeEnable4 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable4").InnerText);
                        dalvarixType.IsLightModeEnable5 = bool.Parse(xn.SelectSingleNode("IsLightModeEnable5").InnerText);
                        dalvarixType.DalvarixName = xn.SelectSingleNode("DalvarixName").InnerText;
                        epiList.Add(dalvarixType);
                    }
                    catch (Exception ex)
                    {
                        AppLog.Error("获取晶圆型号信息失败：\r\n" + file + "\r\n" + ex.ToString());
                        continue;
                    }
                }
                //返回所有的晶圆型号
            }
            return epiList;
        }


        /// <summary>
        /// Parses the numbers between the first '(' and the first ')'. Example: "(2048,4096,3)"
        /// gives [2048,4096,3] and true; int.TryParse allows spaces around each number. Once one
        /// part fails, that part and all later ones are 0 and the result is false: "(5,x,7)" gives
        /// [5,0,0]. Split always yields at least one part, so "()" gives [0] and false. Without
        /// both brackets the array stays null.
        /// </summary>
        private bool GetIntArray(string value, out int[] IntArray)
        {
            IntArray = null;
            bool success = true;
            int openIndex = value.IndexOf('(');
            int closeIndex = value.IndexOf(')');
            if (openIndex != -1 && closeIndex != -1)
            {
                string inner = value.Substring(openIndex + 1, closeIndex - openIndex - 1);
                string[] parts = inner.Split(',');
                if (parts.Length != 0)
                {
                    IntArray = new int[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        int result;
                        success &= int.TryParse(parts[i], out result);
                        IntArray[i] = success ? result : 0;
                    }
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// 反序列化Protobuf 节点数据
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static T Deserialize<T>(ByteString content)
        {
            // The bytes are read as XML with XmlSerializer for T, not as a Protobuf message; the
            // ByteString is only the container.
            byte[] data = content.ToByteArray();
            MemoryStream ms = new MemoryStream(data);
            ms.Seek(0, SeekOrigin.Begin);
            XmlSerializer xml = new XmlSerializer(typeof(T));
            T result = (T)xml.Deserialize(ms);
            ms.Close();
            return result;
        }
        /// <summary>
        ///序列化Protobuf 节点数据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] Serialize<T>(object obj)
        {
            // The serializer is built for T, so obj must be a T for XmlSerializer to accept it.
            byte[] content;
            using (var ms = new MemoryStream())
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(ms, obj);
                content = ms.ToArray();
            }
            return content;
        }

        public static byte[] FileToByte(string filepath)
        {
            byte[] byteBuffer;
            // Reads the whole file with one Read call into a buffer the size of the file; a
            // missing file throws.
            System.IO.FileStream pFileStream = new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            byteBuffer = new byte[pFileStream.Length];
            pFileStream.Read(byteBuffer, 0, (int)pFileStream.Length);
            pFileStream.Close();
            return byteBuffer;
        }
        public static void ByteToFile(string filepath, byte[] byteBuffer)
        {
            // Creates the parent folder when needed; WriteAllBytes replaces any existing file.
            string path = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(filepath, byteBuffer);
        }

        public static void CheckDefectType(string path)
        {
            // Writes a start line and an end line to the console; the file itself is not read or
            // changed.
            Console.WriteLine("开始检查xml配置文件内缺陷类别！" + path);
            Console.WriteLine("结束检查xml配置文件内缺陷类别！" + path);
        }
    }


}

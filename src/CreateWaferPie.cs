/*
 * Converts raw per-position camera frames into Halcon images and collects them under a key built
 * from title prefix, position and frame index. Each complete frame goes to a segmentation thread,
 * which adds colour-space images and cuts the frame into vertical strips for a pool of MThread
 * workers. Worker callbacks shift strip results back into frame coordinates and merge them. Once
 * every strip has reported, the frame goes to InspectDoneEvent or ImageProcDoneEvent. A writer
 * thread drains queued text results to the local D drive or a network share. Init loads flat-field
 * images and particle regions and starts the threads; Stop ends them and releases held results.
 */
using static Sense.Algorithm.Silicon.NewImgItem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Sense.Algorithm.Silicon
{
    public class CreateWaferPie
    {

        /// <summary>
        /// Created and started in Init, then restarted by AddShmImg and OnSmallMapProcDone. Its
        /// elapsed time is therefore the time since the last frame arrived or the last row map
        /// completed, and SW exposes it to callers.
        /// </summary>
        private Stopwatch sw;
        /// <summary>
        /// Runs SegRun. It is created in Start and, in Stop, joined in 1 ms slices for about 200 ms
        /// before the reference is dropped.
        /// </summary>
        private Thread segThread;
        /// <summary>
        /// Runs WriteRun, which drains txtItems. Like segThread, it is created in Start and given a
        /// bounded join in Stop.
        /// </summary>
        private Thread writeThread;
        /// <summary>
        /// Queue shared between AddTxt, called from worker callbacks, and WriteRun, always under
        /// locker2. It is only created in Start, so AddTxt called before the first Start meets a
        /// null queue.
        /// </summary>
        private Queue<TxtItem> txtItems;




        /// <summary>
        /// Auto-reset event that wakes SegRun. Several Notify calls made before SegRun waits
        /// collapse into one wake, but no key is lost, because SegRun drains the whole of segList
        /// on each wake.
        /// </summary>
        private AutoResetEvent _newCmdEvent;
        /// <summary>
        /// Keys of frames ready to be split, filled by AddReq and emptied by GetReqList and
        /// ClearReq under locker. It is recreated by each Start, so it is null before the first
        /// Start.
        /// </summary>
        private List<string> segList;
        /// <summary>
        /// Released in Stop if it has been set.
        /// </summary>
        private HalconDotNet.HShapeModel shapeModel;
        private ProductInfo currProduct;
        /// <summary>
        /// Wafer titles whose frames SegRun discards instead of splitting; the title is compared
        /// with the part of the key before the first '|'. Stop sets it to null, and SegRun checks
        /// for null before using it.
        /// </summary>
        private List<string> TimeOutTitles;
        private HalconDotNet.HTuple MarkMatchCount;


        /// <summary>
        /// Guards txtItems, so the enqueue in AddTxt and the dequeue in WriteRun never overlap. It
        /// is static, so every instance shares it.
        /// </summary>
        public static readonly object locker2 = new Object();
        /// <summary>
        /// Guards insertion into and removal from CmdResults in AddShmImg, SegRun,
        /// OnSmallMapProcDone and the completion branch of OnResultProcDone. It is static, so every
        /// instance shares it.
        /// </summary>
        public static readonly object locker1 = new Object();
        /// <summary>
        /// Guards segList. OnResultProcDone also takes it, so merges of strip results coming from
        /// different worker threads into the same frame result happen one at a time.
        /// </summary>
        public static readonly object locker = new Object();



        private OpenCvSharp.Mat cvModel;
        private int cvWidth;
        private int cvHeight;
        /// <summary>
        /// Initialised in Init, and again in Start, from the product's model path. SegRun calls
        /// Detect only when _isAIInitCompleted is true, and Stop disposes it.
        /// </summary>
        private AIDetectHelper aiTool;
        /// <summary>
        /// Raised once per finished frame whose command has no InspectDoneEvent. It receives
        /// bigIndex, position, KeyTitle and a BigResult, and it is invoked while locker1 is held,
        /// so handlers run inside that lock.
        /// </summary>
        public PosImageProcDoneHandler ImageProcDoneEvent;

        /// <summary>
        /// net use 连接
        /// </summary>
        public static string AccountName;
        public static string PassWord;
        /// <summary>
        /// With AccountName and PassWord, this is passed to SharedTool before every access to the
        /// share. The share root is built as "\\" + Address + "\" + disk letter whenever the
        /// configured disk is not D.
        /// </summary>
        public static string Address;
        /// <summary>
        /// One ICmd per frame, keyed "titlePrefix|pos|bigIndex". An entry is added or merged by
        /// AddShmImg and stays until its last strip reports, its title is found in TimeOutTitles,
        /// or Stop clears the dictionary.
        /// </summary>
        public Dictionary<string, ICmd> CmdResults { get; set; }
        public Stopwatch SW
        {
            get
            {
                return this.sw;
            }
        }
        public ProductInfo CurrProduct
        {
            get { return currProduct; }
            set { currProduct = value; }
        }

        /// <summary>
        /// Holds FieleImages (position to per-channel flat-field images) and ParticleRegions
        /// (position to region, or null when none was loaded). Init rebuilds both with position
        /// keys starting at 1.
        /// </summary>
        ParamFile paramFile;

        /// <summary>
        /// Native entry point; result_numbers is passed by reference, so the native side can write
        /// a count back into the caller's variable.
        /// </summary>
        [DllImport(@"match_dll\shape_based_matching_test.dll", EntryPoint = "shape_match")]
        public static extern IntPtr shape_match(string mode, IntPtr img_arr, int width, int height, string template_path, string template_save_path, float angle_min, float angle_max, float weak_thresh, float strong_thresh, int duplicate_removal_mode, float match_threshold, float nms_score_thresh, float nms_thresh, string output, bool visualization, ref int result_numbers);

        /// <summary>
        /// Only helpers and the result dictionary are built here. segList, the wake event, txtItems
        /// and the worker pool are created in Start, so Init must run before frames are added.
        /// </summary>
        public CreateWaferPie()
        {
            aiTool = new AIDetectHelper();
            paramFile = new ParamFile();
            CmdResults = new Dictionary<string, ICmd>();
            this._isRunning = false;
            this.deformable = false;
            TimeOutTitles = new List<string>();

            MarkMatchCount = new HalconDotNet.HTuple();

        }
        /// <summary>
        /// Runs Stop when the object is finalised. Stop checks the threads and the worker list for
        /// null, so it also works when Start never ran.
        /// </summary>
        ~CreateWaferPie()
        {
            Stop();
        }




        /// <summary>
        /// Does nothing before the first Start, because the event does not exist yet. After Start,
        /// each call lets SegRun pass WaitOne once.
        /// </summary>
        public void Notify()
        {
            if (_newCmdEvent != null)
            {
                _newCmdEvent.Set();
            }
        }
        /// <summary>
        /// Used by Stop so that SegRun, woken for shutdown, finds no pending keys. The null check
        /// covers Stop before any Start.
        /// </summary>
        private void ClearReq()
        {
            lock (locker)
            {
                if (segList != null)
                    segList.Clear();
            }
        }

        /// <summary>
        /// Throws if called before Start, since segList is still null. CheckCmd is the caller and
        /// pairs it with Notify.
        /// </summary>
        public void AddReq(string req)
        {
            lock (locker)
            {
                segList.Add(req);
            }
        }
        /// <summary>
        /// Copies and clears the list inside one lock. A key added at the same moment therefore
        /// either joins this batch or stays for the next wake; it is never lost or handled twice.
        /// </summary>
        private List<string> GetReqList()
        {
            List<string> ret = new List<string>();
            lock (locker)
            {
                for (int i = 0; i < segList.Count; i++)
                {
                    ret.Add(segList[i]);
                }
                segList.Clear();
            }
            return ret;
        }
        /// <summary>
        /// Set by Stop and cleared by Start. SegRun reads it only after waking, which is why Stop
        /// calls Notify after setting it. WriteRun reads it on every loop and every retry.
        /// </summary>
        bool stopFlag = false;
        /// <summary>
        /// Stored by Init; in the code shown it only decides whether Init calls InitFileTime.
        /// </summary>
        bool isHost = false;
        /// <summary>
        /// Number of vertical strips per frame. SegRun cuts this many, and OnResultProcDone treats
        /// a frame as finished once this many strip callbacks have arrived.
        /// </summary>
        int numSeg = 10;
        /// <summary>
        /// Segmentation loop. On each wake it takes every pending key and looks up the frame.
        /// Timed-out titles are discarded; otherwise it copies the particle region and, when AI
        /// initialised, runs detection. It then rebuilds the colour-space images and cuts every
        /// image into numSeg strips, which it hands round-robin to the worker threads. An exception
        /// for one key is logged and the loop moves on; any other exception ends the thread.
        /// </summary>
        private void SegRun()
        {
            Sense.Client.SDK.Logger.LogInfo("切割线程开启---->", null);
            try
            {
                while (true)
                {
                    // Blocks until Notify. After a wake the stop flag is checked first, so a wake
                    // from Stop ends the loop even if keys remain.
                    _newCmdEvent.WaitOne();//main process if 'Wait'. 
                    if (this.stopFlag)
                    {
                        break;
                    }
                    if (segList.Count > 0)
                    {
                        List<string> ids = GetReqList();

                        for (int i = 0; i < ids.Count; i++)
                        {
                            string id = ids[i];
                            // A key can be queued again after its entry was removed, for example
                            // after a timeout discard, so a missing entry is logged and skipped
                            // rather than treated as an error.
                            if (CmdResults.ContainsKey(id) == false)
                            {
                                AppLog.Error("待处理图片序号不存在：" + id);
                                continue;
                            }
                            if (TimeOutTitles != null && TimeOutTitles.Count > 0)
                            {
                                // Keys are built as titlePrefix|pos|bigIndex, so element 0 is the
                                // wafer title prefix. Frames of a listed title have their images
                                // disposed and their entry removed without being split.
                                string title = id.Split('|')[0];
                                if (TimeOutTitles.Contains(title))
                                {
                                    AppLog.Error("此图片为超时料片图片，不进行处理");
                                    CmdResults[id].result.Dispose();
                                    CmdResults[id].result = null;
                                    lock (CreateWaferPie.locker1)
                                    {
                                        CmdResults[id] = null;
                                        CmdResults.Remove(id);
                                    }
                                    continue;
                                }
                            }

                            try
                            {
                                int bigIndex = CmdResults[id].result.BigIndex;
                                // Pos is an InspectPos value cast to int; it is the same 1-based
                                // key Init used for ParticleRegions.
                                int pos = (int)CmdResults[id].result.Pos;
                                // The dictionary indexer throws KeyNotFoundException if Init loaded no
                                // entry for this position; the catch below then logs it and goes on
                                // with the next id.
                                if (paramFile.ParticleRegions[pos] != null)
                                {

                                    // The clone gives this frame its own region, so disposing the
                                    // frame's result later does not touch the copy kept in
                                    // paramFile for the next frame at this position.
                                    CmdResults[id].result.ParticleRegion = paramFile.ParticleRegions[pos].Clone();
                                }

                                // Only frames not yet marked done are split. ProcCount and the
                                // timer are reset, so the counts and times recorded for this frame
                                // start from zero.
                                if (CmdResults[id].result.ProcDone == false)
                                {
                                    CmdResults[id].result.ProcCount = 0;
                                    CmdResults[id].result.tk.Reset();
                                    TimeCount tkk = new TimeCount(); tkk.Reset();
                                    CmdResults[id].result.CurrProduct = currProduct;
                                    #region AI 检测
                                    // Detection runs on the first channel and is given the frame's
                                    // global column and row. Its count and candidates are stored
                                    // on the result for later steps.
                                    if (aiTool._isAIInitCompleted)
                                    {
                                        AIResult aiResult = new AIResult();
                                        aiResult.count = aiTool.Detect(CmdResults[id].result.Imgs[0],out aiResult.candidates,CmdResults[id].result.GlobalColumn,CmdResults[id].result.GlobalRow);

                                        CmdResults[id].result.airesult = aiResult;
                                        AppLog.Info("ai 检测完成");
                                        // The segmentation thread pauses for one second after each
                                        // detection, so every frame queued behind this one waits
                                        // that long before splitting.
                                        Thread.Sleep(1000);

                                    }
                                    else
                                    {
                                        AppLog.Error("ai 初始化异常，跳过检测!");
                                    }

                                    #endregion
                                    //清空并建立空间变换
                                    if (CmdResults[id].result.SpaceImgs != null && CmdResults[id].result.SpaceImgs.Count > 0)
                                    {
                                        // Any colour-space images left from an earlier pass are
                                        // disposed and the list is rebuilt empty. Each pass over
                                        // Imgs below then appends to a fresh list.
                                        for (int i2 = 0; i2 < CmdResults[id].result.SpaceImgs.Count; i2++)
                                        {
                                            if (CmdResults[id].result.SpaceImgs[i2] != null && CmdResults[id].result.SpaceImgs[i2].Count > 0)
                                            {
                                                for (int j = 0; j < CmdResults[id].result.SpaceImgs[i2].Count; j++)
                                                {
                                                    if (CmdResults[id].result.SpaceImgs[i2][j] != null)
                                                        CmdResults[id].result.SpaceImgs[i2][j]?.Dispose();
                                                    CmdResults[id].result.SpaceImgs[i2][j] = null;
                                                }
                                                CmdResults[id].result.SpaceImgs[i2].Clear();
                                                CmdResults[id].result.SpaceImgs[i2] = null;
                                            }
                                        }
                                        CmdResults[id].result.SpaceImgs.Clear();
                                        CmdResults[id].result.SpaceImgs = null;
                                        CmdResults[id].result.SpaceImgs = new List<List<HalconDotNet.HImage>>();
                                    }

                                    // Only three-channel images add an entry, so SpaceImgs[n]
                                    // belongs to the n-th colour image, not to Imgs[n]. For
                                    // example, channels [gray, colour, colour] give two entries,
                                    // and the first belongs to channel 2.
                                    for (int k = 0; k < CmdResults[id].result.Imgs.Count; k++)
                                    {
                                        if (CmdResults[id].result.Imgs[k] != null)
                                        {
                                            int channels = (int)CmdResults[id].result.Imgs[k].CountChannels();
                                            if (channels == 3)
                                            {
                                                HalconDotNet.HImage red, green, blue;
                                                red = CmdResults[id].result.Imgs[k].Decompose3(out green, out blue);
                                                HalconDotNet.HImage gray, hue, saturation, hsvValue;
                                                //转换空间并添加
                                                gray = red.Rgb3ToGray(green, blue);
                                                // TransFromRgb with "hsv" returns the hue image and
                                                // hands back saturation and value through the out
                                                // parameters. The seven images are stored in the
                                                // fixed order gray, red, green, blue, hue,
                                                // saturation, value.
                                                hue = red.TransFromRgb(green, blue, out saturation, out hsvValue, "hsv");
                                                List<HalconDotNet.HImage> imgs = new List<HalconDotNet.HImage>();
                                                imgs.Add(gray);
                                                imgs.Add(red);
                                                imgs.Add(green);
                                                imgs.Add(blue);
                                                imgs.Add(hue);
                                                imgs.Add(saturation);
                                                imgs.Add(hsvValue);
                                                CmdResults[id].result.SpaceImgs.Add(imgs);

                                            }

                                        }
                                    }





                                    int imageWidth, imageHeight;
                                    // The first channel's size sets the strip bounds for every
                                    // channel and colour-space image. Imgs[0] must therefore be
                                    // present and all channels must share its size.
                                    CmdResults[id].result.Imgs[0].GetImageSize(out imageWidth, out imageHeight);

                                    // Strip j spans columns j*W/numSeg through (j+1)*W/numSeg, and
                                    // the multiply comes before the integer divide. For W 4096 and
                                    // ten strips, strip 1 is columns 409 to 819 and strip 2 starts
                                    // at 819, so neighbouring strips share their boundary column.
                                    for (int j = 0; j < this.numSeg; j++)
                                    {
                                        List<HalconDotNet.HImage> imgs_seg = new List<HalconDotNet.HImage>();

                                        for (int c = 0; c < CmdResults[id].result.Imgs.Count; c++)
                                        {
                                            HalconDotNet.HImage strip = CmdResults[id].result.Imgs[c].CropRectangle1
                                                                    (0, j * imageWidth / numSeg, imageHeight, (j + 1) * imageWidth / numSeg);
                                            imgs_seg.Add(strip);
                                        }

                                        // Each strip gets its own ResultInfo, which the worker
                                        // fills in. Its GlobalColumn, set below, is what
                                        // OnResultProcDone adds back to the strip's results.
                                        ResultInfo result = new ResultInfo();

                                        result.Imgs = imgs_seg;
                                        // Each strip gets its part of the colour-space images and the particle region.
                                        result.SpaceImgs = new List<List<HalconDotNet.HImage>>();
                                        for (int sp = 0; sp < CmdResults[id].result.SpaceImgs.Count; sp++)
                                        {
                                            List<HalconDotNet.HImage> space_seg = new List<HalconDotNet.HImage>();
                                            // Every colour-space image is cropped with the same
                                            // rectangle as the channel images, so strip pixels
                                            // line up across all of them.
                                            for (int c = 0; c < CmdResults[id].result.SpaceImgs[sp].Count; c++)
                                            {
                                                space_seg.Add(CmdResults[id].result.SpaceImgs[sp][c].CropRectangle1
                                                                    (0, j * imageWidth / numSeg, imageHeight, (j + 1) * imageWidth / numSeg));
                                            }
                                            result.SpaceImgs.Add(space_seg);
                                        }
                                        if (CmdResults[id].result.ParticleRegion != null)
                                        {
                                            HalconDotNet.HHomMat2D toStrip = new HalconDotNet.HHomMat2D();
                                            // The rigid transform is a pure translation of minus
                                            // the strip offset along the columns. With an offset
                                            // of 1228, a region pixel at column 1300 moves to
                                            // column 72 in strip coordinates.
                                            toStrip.VectorAngleToRigid(0, 0, 0, 0, -(j * imageWidth / numSeg), 0);
                                            result.ParticleRegion = CmdResults[id].result.ParticleRegion.AffineTransRegion(toStrip, "nearest_neighbor");
                                        }
                                        result.SegIndex = j;
                                        result.BigIndex = CmdResults[id].result.BigIndex;
                                        result.CmdIndex = id;
                                        result.GlobalRow = 0;
                                        // GlobalRow is zero because strips always start at the top
                                        // row. GlobalColumn is the strip's left edge in frame
                                        // coordinates.
                                        result.GlobalColumn = j * imageWidth / numSeg;
                                        result.CurrProduct = CmdResults[id].result.CurrProduct;
                                        result.Pos = CmdResults[id].result.Pos;
                                        result.KeyTitle = CmdResults[id].result.KeyTitle;
                                        result.WaferTitle = CmdResults[id].result.WaferTitle;

                                        // SegResults[j] is read back immediately, which assumes
                                        // SegResults started empty for this frame. SegProcDone
                                        // gets a false slot at the same index, and
                                        // OnResultProcDone later sets it to true.
                                        CmdResults[id].result.SegResults.Add(result);
                                        CmdResults[id].result.SegProcDone.Add(false);

                                        // Round-robin placement. With four workers, strips 0, 4
                                        // and 8 go to worker 0. ProcTheads cannot be empty here,
                                        // because CheckCmd queues keys only when the pool has
                                        // members.
                                        int index = j % this.ProcTheads.Count;

                                        this.ProcTheads[index].AddResult(CmdResults[id].result.SegResults[j]);
                                    }
                                }
                            }
                            catch (Exception e2)
                            {
                                // A failure on one frame is logged with its key and the loop
                                // continues with the next key. The entry stays in CmdResults, and
                                // its strips may be only partly handed out.
                                AppLog.Error("CmdIndex:" + id + "," + e2.ToString());

                            }

                        }
                        ids = null;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only for exceptions outside the per-key try, for example from WaitOne.
                // The thread then exits, and only a new Start creates another.
                AppLog.Error(e.ToString());
            }
            Sense.Client.SDK.Logger.LogInfo("切割线程退出<----", null);
        }




        /// <summary>
        /// Writer thread. It drains txtItems one item every 100 ms or so, and retries each item
        /// every 100 ms until TryWrite succeeds or the thread is stopped.
        /// </summary>
        private void WriteRun()
        {
            AppLog.Info("单独写txt线程启动!");
            while (true)
            {
                if (stopFlag)
                {
                    break;
                }
                TxtItem item = null;
                // Dequeues under the lock but writes outside it, so AddTxt callers never wait on
                // disk or network input and output.
                lock (CreateWaferPie.locker2)
                {
                    if (txtItems.Count > 0)
                    {
                        item = txtItems.Dequeue();
                    }
                }
                if (item != null)
                {

                    string fileName = item.bigIndex + ".txt";
                    // Counts failed attempts. A write that succeeds on the third attempt leaves
                    // writeCount at 2 and logs a warning; a single failure is not logged here.
                    int writeCount = 0;
                    // There is no upper bound on retries: an item that always fails blocks every
                    // later item until stopFlag is set, and is then dropped.
                    while (!stopFlag)
                    {
                        if (TryWrite(item.Path, fileName, item.Data))
                        {
                            break;
                        }
                        else
                        {
                            writeCount++;
                            Thread.Sleep(100);
                        }
                    }
                    if (writeCount > 1)
                    {
                        AppLog.Warn("尝试写入次数:" + writeCount);
                    }
                }
                // The pause after each loop limits the writer to roughly ten items per second,
                // even when the queue is long.
                Thread.Sleep(100);
            }
            AppLog.Info("单独写txt线程停止!");

        }
        /// <summary>
        /// Returns false only when an exception escapes. For the share branch, a missing share root
        /// is logged but still returns true, so WriteRun moves on without retrying that item.
        /// </summary>
        private bool TryWrite(string path, string name, string data)
        {
            bool written = false;
            try
            {
                // For the local disk the path is the drive letter, ':' and path; callers pass
                // "/npy_path/...", which gives "D:/npy_path/...".
                if (AppCfg.Cfg.SaveDisk == "D" || AppCfg.Cfg.SaveDisk == "d")
                {
                    if (!System.IO.Directory.Exists(AppCfg.Cfg.SaveDisk + ":" + path))
                    {
                        System.IO.Directory.CreateDirectory(AppCfg.Cfg.SaveDisk + ":" + path);
                    }
                    System.IO.File.WriteAllText(AppCfg.Cfg.SaveDisk + ":" + path + name, data);
                    AppLog.Info("写txt成功:" + AppCfg.Cfg.SaveDisk + ":" + path + name);
                }
                else
                {
                    // Any disk letter other than D goes to the share. SharedTool is opened with
                    // the static credentials for every single write, and the text lands at
                    // "\\Address\Disk" + path + name.
                    using (SharedTool st = new SharedTool(CreateWaferPie.AccountName, CreateWaferPie.PassWord, CreateWaferPie.Address))
                    {
                        string spath = @"\\" + CreateWaferPie.Address + @"\" + AppCfg.Cfg.SaveDisk;
                        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(spath);
                        if (dir.Exists)
                        {
                            if (!System.IO.Directory.Exists(spath + path))
                            {
                                System.IO.Directory.CreateDirectory(spath + path);
                            }
                            System.IO.File.WriteAllText(spath + path + name, data);
                            AppLog.Info("写txt成功:" + spath + path + name);
                        }
                        else
                        {
                            AppLog.Info("txt因从机连接失败而写入失败，请检查账号、密码、IP地址");
                        }
                        st.Dispose();
                    }
                }
                written = true;

            }
            catch (Exception e)
            {
                AppLog.Error("尝试写入txt失败，" + e.ToString());
            }
            return written;
        }
        /// <summary>
        /// Returns true when the name can be used as one path segment. Null and names made only of
        /// dots, such as "..", are rejected, as is any character from Path.GetInvalidFileNameChars,
        /// which includes the path separators. An empty string passes.
        /// </summary>
        private static bool IsFolderName(string name)
        {
            if (name == null)
                return false;
            if (name.Length > 0 && name.Trim('.').Length == 0)
                return false;
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        /// <summary>
        /// Called from worker callbacks, so the enqueue must hold locker2 while WriteRun may be
        /// dequeuing.
        /// </summary>
        private void AddTxt(TxtItem text)
        {
            lock (CreateWaferPie.locker2)
            {
                txtItems.Enqueue(text);
            }
        }



        bool deformable;
        /// <summary>
        /// Returns false for a null product or on any exception. It first disposes the region and
        /// image tables left by a previous product. For each position it then loads one flat-field
        /// image per channel and a particle region, from the platform when online and from relative
        /// local paths when offline. Only on the first call, while no threads run, it checks the
        /// graphics adapter, initialises AI and calls Start. Later calls only swap the product and
        /// its files.
        /// </summary>
        public bool Init(ProductInfo product, bool offline = true, bool isHost = false)
        {
            bool success = false;
            this.isHost = isHost;
            if (product != null)
            {
                try
                {
                    AppLog.Info("当前待处理料型id:" + product.id + ",model:" + product.model);
                    // sw must exist before any frame arrives, because AddShmImg calls Restart on
                    // it.
                    this.sw = new Stopwatch();
                    this.sw.Start();
                    this.currProduct = product;
                    #region 初始化Regions
                    // Every region in the nested lists is disposed and the table is left null; it
                    // is not rebuilt here.
                    if (paramFile.Regions != null && paramFile.Regions.Count > 0)
                    {
                        foreach (List<List<HalconDotNet.HRegion>> regs in paramFile.Regions.Values)
                        {
                            for (int i = 0; i < regs.Count; i++)
                            {
                                if (regs[i] != null && regs[i].Count > 0)
                                {
                                    for (int j = 0; j < regs[i].Count; j++)
                                    {
                                        if (regs[i][j] != null)
                                            regs[i][j].Dispose();
                                        regs[i][j] = null;
                                    }
                                    regs[i].Clear();
                                    regs[i] = null;
                                }
                            }
                            regs.Clear();
                        }
                        paramFile.Regions.Clear();
                        paramFile.Regions = null;
                    }
                    #endregion

                    #region 初始化Images

                    if (paramFile.FieleImages != null && paramFile.FieleImages.Count > 0)
                    {
                        foreach (List<HalconDotNet.HImage> imgs in paramFile.FieleImages.Values)
                        {
                            // The outer index loop ends after its first pass, because that pass
                            // clears the list and Count drops to zero. Each image is disposed
                            // exactly once.
                            for (int i = 0; i < imgs.Count; i++)
                            {
                                if (imgs != null && imgs.Count > 0)
                                {
                                    for (int j = 0; j < imgs.Count; j++)
                                    {

                                        if (imgs[j] != null)
                                            imgs[j].Dispose();
                                        imgs[j] = null;
                                    }
                                    imgs.Clear();
                                }
                            }
                            imgs.Clear();
                        }
                        paramFile.FieleImages.Clear();
                        paramFile.FieleImages = null;
                    }
                    // Recreated empty even when it was already null, so the Add calls in the
                    // position loop below always have a target.
                    paramFile.FieleImages = new Dictionary<int, List<HalconDotNet.HImage>>();
                    if (paramFile.ParticleRegions != null && paramFile.ParticleRegions.Count > 0)
                    {
                        foreach (HalconDotNet.HRegion reg in paramFile.ParticleRegions.Values)
                        {
                            if (reg != null)
                                reg.Dispose();
                        }
                        paramFile.ParticleRegions.Clear();
                        paramFile.ParticleRegions = null;
                    }
                    // Same reset for particle regions. A null value is stored when a position has
                    // no region, and SegRun checks for null before cloning.
                    paramFile.ParticleRegions = new Dictionary<int, HalconDotNet.HRegion>();
                    #endregion


                    #region 初始化平场标准图
                    //初始化平场标准图
                    for (int i = 1; i <= currProduct.Positions.Count; i++)
                    {
                        //相对文件路径
                        string path = product.id + "/Pos" + i + "/";
                        //相对服务器
                        string pos = "Pos" + i;
                        //获取平场标准图像
                        List<HalconDotNet.HImage> fileImgs = new List<HalconDotNet.HImage>();
                        // Channel j loads field_(j+1).tiff from "<product id>/Pos<i>/", relative
                        // to the working directory. For product 7, position 2 and channel 0, that
                        // is 7/Pos2/field_1.tiff.
                        for (int j = 0; j < currProduct.GetPos(i).ChannelCount; j++)
                        {
                            HalconDotNet.HImage fileImg = null;
                            string filename = "field_" + (j + 1) + ".tiff";
                            if (offline == false)
                            {
                                // Online, the blob is requested by material ID, file name and
                                // "Pos<i>". It counts as found only when the request succeeds and
                                // returns non-empty content.
                                Sense.Socket.AOIClient.ResponseData<Sense.Client.Proto.BlobConfigurationBuf> response = Sense.Socket.AOIClient.PlatformSocketHandler.GetBlobConfigByName(Sense.Socket.AOIClient.PlatformSocketClient.Instance, product.materialID, filename, pos);
                                if (response.IsSuccess && response.Datas.Count > 0 && response.Datas[0].Content.ToArray().Length > 0)
                                {
                                    fileImg = new HalconDotNet.HImage();
                                    AppLog.Debug("读取平场图片:" + path + filename);
                                    // The downloaded bytes are written to the same relative path
                                    // the offline branch reads, and Halcon then reads the image
                                    // from that file.
                                    AppCfg.ByteToFile(path + filename, response.Datas[0].Content.ToArray());
                                    fileImg.ReadImage(path + filename);
                                }
                                else
                                {
                                    AppLog.Error("平场图片:" + filename + "远程数据加载失败！");
                                    // success is set to false here, but the unconditional success = true
                                    // after the loop overrides it, so Init still returns true when
                                    // files are missing.
                                    success = false;

                                }

                            }
                            else
                            {
                                if (File.Exists(path + filename))
                                {

                                    fileImg = new HalconDotNet.HImage();
                                    fileImg.ReadImage(path + filename);
                                }
                                else
                                {
                                    AppLog.Error("平场图片:" + path + filename + "本地数据加载失败！");
                                    success = false;
                                }
                            }
                            // A missing channel is stored as null, so list indexes keep matching
                            // channel numbers. ApplyField for that channel then fails inside its
                            // catch.
                            fileImgs.Add(fileImg);
                        }
                        AppLog.Debug($"添加平场标准图片,pos={i},imageCount={fileImgs.Count}");
                        // Add throws on a duplicate key; the table was just recreated and
                        // positions run 1, 2, 3 and so on, so keys are unique here.
                        paramFile.FieleImages.Add(i, fileImgs);
                        AppLog.Info($"Count:{paramFile.FieleImages.Count}, Key:  {paramFile.FieleImages.Keys}");
                        //初始化particle区域图

                        string partName = "particle.tif";
                        HalconDotNet.HRegion particle = null;
                        // Particle regions follow the same online and offline rules as the
                        // flat-field images, from particle.tif in the same folder. A failure
                        // stores null for the position.
                        if (offline == false)
                        {
                            Sense.Socket.AOIClient.ResponseData<Sense.Client.Proto.BlobConfigurationBuf> responsePart = Sense.Socket.AOIClient.PlatformSocketHandler.GetBlobConfigByName(Sense.Socket.AOIClient.PlatformSocketClient.Instance, product.materialID, partName, pos);
                            if (responsePart.IsSuccess && responsePart.Datas.Count > 0 && responsePart.Datas[0].Content.ToArray().Length > 0)
                            {
                                particle = new HalconDotNet.HRegion();
                                AppLog.Debug("读取Particle 区域:" + path + partName);
                                AppCfg.ByteToFile(path + partName, responsePart.Datas[0].Content.ToArray());
                                particle.ReadRegion(path + partName);
                            }
                            else
                            {
                                AppLog.Error("Particle 区域:" + partName + "远程数据加载失败！");
                                success = false;
                            }
                        }
                        else
                        {
                            if (File.Exists(path + partName))
                            {

                                particle = new HalconDotNet.HRegion();
                                particle.ReadRegion(path + partName);
                            }
                            else
                            {
                                AppLog.Error("Particle 区域:" + path + partName + "本地数据加载失败！");
                                success = false;
                            }
                        }
                        paramFile.ParticleRegions.Add(i, particle);

                    }
                    #endregion
                    // Only a warning: the loop stops at the first defect class, other than the
                    // three excluded names, whose NG level is 0. Init carries on either way.
                    foreach (var item in product.NGClasses)
                    {
                        if (item != null)
                        {
                            if (item.DefectName != "OK" && item.DefectName != "坐标缺失" && item.DefectName != "补全坐标")
                            {
                                if (item.NGLevel == 0)
                                {
                                    AppLog.Error("缺陷等级未设置完全，请注意检查！");
                                    break;
                                }
                            }
                        }
                    }

                    // The block below runs only on the first successful Init, or after a Stop,
                    // because Start sets _isRunning to true.
                    if (this._isRunning == false)
                    {

                        #region AI 初始化
                        //当前仅在RTX3080上 部署,因此需要进行筛选判断
                        ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher("select * from Win32_VideoController");
                        // The adapter list is only printed to the console; the check below decides
                        // whether the AI model is loaded here.
                        Console.WriteLine("获取当前设备显卡信息");
                        bool is3080 = false;

                        foreach (ManagementObject wmiMObject in wmiSearcher.Get())
                        {
                            Console.WriteLine("Name - " + wmiMObject["Name"] + "</br>");
                            Console.WriteLine("DeviceID - " + wmiMObject["DeviceID"] + "</br>");
                            Console.WriteLine("AdapterRAM - " + wmiMObject["AdapterRAM"] + "</br>");
                            Console.WriteLine("AdapterDACType - " + wmiMObject["AdapterDACType"] + "</br>");
                            Console.WriteLine("Monochrome - " + wmiMObject["Monochrome"] + "</br>");
                            Console.WriteLine("InstalledDisplayDrivers - " + wmiMObject["InstalledDisplayDrivers"] + "</br>");
                            Console.WriteLine("DriverVersion - " + wmiMObject["DriverVersion"] + "</br>");
                            Console.WriteLine("VideoProcessor - " + wmiMObject["VideoProcessor"] + "</br>");
                            Console.WriteLine("VideoArchitecture - " + wmiMObject["VideoArchitecture"] + "</br>");
                            Console.WriteLine("VideoMemoryType - " + wmiMObject["VideoMemoryType"] + "</br>");
                            // Reassigned for each adapter, so the last adapter the query returns
                            // decides the flag. Its name must contain both "30" and the vendor
                            // string.
                            is3080 = wmiMObject["Name"].ToString().Contains("30") && wmiMObject["Name"].ToString().Contains("NVIDIA");
                        }
                        if (is3080)
                        {
                            // The model path is set to "<id>/best.onnx", relative to the working
                            // directory, so the length check always passes. On other adapters the
                            // product's own path stays as it was, and Start then uses that path.
                            currProduct.ai_model_path = currProduct.id.ToString() + "/best.onnx";
                            if (currProduct.ai_model_path != null && currProduct.ai_model_path.Length > 0)
                            {
                                bool result = aiTool.Init(currProduct.ai_model_path, 0.3f, 0.5f, currProduct.ShmWidth, currProduct.ShmHeight);
                                AppLog.Info("AI 初始化结果： " + result);
                            }
                            else
                            {
                                AppLog.Info("AI 模型路径未设置！");
                            }
                        }
                        #endregion
                        // Skipped when isHost is true. The host call passes the flag into Init.
                        if (!isHost)
                            AppCfg.Instance.InitFileTime();
                        AppLog.Info("初次初始化,准备开启处理线程!");
                        // Start runs AI initialisation again with the current model path, this
                        // time with zero image sizes.
                        this.Start();

                    }
                    success = true;
                }
                catch (Exception e)
                {
                    AppLog.Error(e.ToString());
                    success = false;
                }
            }
            else return success;
            return success;
        }

        bool _isRunning;
        /// <summary>
        /// Worker pool filled by Start and emptied by Stop. SegRun assigns strips by index modulo
        /// its count, and each worker's ResultProcDone is wired to OnResultProcDone.
        /// </summary>
        public List<MThread> ProcTheads;
        /// <summary>
        /// Order matters. The list and event must exist before SegRun starts, because SegRun waits
        /// on the event at once. The workers are created after SegRun starts, which is safe because
        /// no key is queued until CheckCmd sees a non-empty pool.
        /// </summary>
        public void Start()
        {
            stopFlag = false;
            segList = new List<string>();
            _newCmdEvent = new AutoResetEvent(false);

            this.segThread = new Thread(new ThreadStart(this.SegRun));
            this.segThread.Priority = ThreadPriority.AboveNormal;
            this.segThread.Start();
            txtItems = new Queue<TxtItem>();
            this.writeThread = new Thread(new ThreadStart(this.WriteRun));
            this.writeThread.Priority = ThreadPriority.AboveNormal;
            this.writeThread.Start();

            #region AI 初始化
            if (currProduct.ai_model_path != null && currProduct.ai_model_path.Length > 0)
            {
                bool result = aiTool.Init(currProduct.ai_model_path, 0.3f, 0.5f, 0, 0);
                AppLog.Info("AI 初始化结果： " + result);
            }
            else
            {
                AppLog.Info("AI 模型路径未设置！");
            }
            #endregion

            #region 拆分图形线程
            ProcTheads = new List<MThread>();
            // The pool size comes from configuration, with a separate count when a debugger is
            // attached.
            var count = Debugger.IsAttached ? AppCfg.Cfg.debuggerThreadCount : AppCfg.Cfg.procThreadCount;
            for (int i = 0; i < count; i++)
            {
                MThread procThread = new MThread();
                procThread.TName = "Proc-" + (i + 1);
                // Each worker reports its finished strips through this handler; Stop unsubscribes
                // before stopping the worker.
                procThread.ResultProcDone += OnResultProcDone;
                ProcTheads.Add(procThread);
            }
            foreach (MThread item in ProcTheads)
            {
                item.Start();
            }
            #endregion


            this._isRunning = true;
        }
        /// <summary>
        /// 线程交出，小图切割和大图处理接口
        /// </summary>
        public void Stop()
        {
            // Order matters: set the flag, drop pending keys, then wake SegRun. It then sees the
            // flag right after WaitOne and exits instead of splitting more frames.
            stopFlag = true;
            ClearReq();
            Notify();
            // Shared time limit in milliseconds for the segmentation thread, the writer thread and
            // each worker. A thread still alive after it is no longer referenced here and is not
            // aborted.
            int waitTime = 200;
            if (segThread != null && segThread.IsAlive)
            {
                TimeCount join = new TimeCount();
                bool isExit = true;
                while (true)
                {
                    if (join.GetTime() > waitTime)
                        break;
                    // Joins in 1 ms slices until the thread exits or the limit passes, for an exit
                    // time between about 2 and about 200 ms.
                    isExit = segThread.Join(1);
                    if (segThread != null)
                    {
                        isExit = isExit && segThread.Join(1);
                    }
                    Thread.Sleep(1);
                    if (isExit)
                        break;
                }
            }
            segThread = null;


            // WriteRun checks the flag on every loop and retry, but a write already in progress,
            // or the pause after it, must finish before it can exit.
            if (writeThread != null && writeThread.IsAlive)
            {
                TimeCount join = new TimeCount();
                bool isExit = true;
                while (true)
                {
                    if (join.GetTime() > waitTime)
                        break;
                    isExit = writeThread.Join(1);
                    if (writeThread != null)
                    {
                        isExit = isExit && writeThread.Join(1);
                    }
                    Thread.Sleep(1);
                    if (isExit)
                        break;
                }
            }
            writeThread = null;


            if (shapeModel != null)
            {
                shapeModel.ClearShapeModel();
                shapeModel.Dispose();
                shapeModel = null;
            }



            if (ProcTheads != null && ProcTheads.Count > 0)
            {
                foreach (MThread item in ProcTheads)
                {
                    item.ResultProcDone -= OnResultProcDone;
                    #region 停止线程

                    // Each worker gets the same 200 ms limit after losing its subscription, so
                    // late strip results no longer reach OnResultProcDone.
                    item.Stop(waitTime);
                    #endregion
                }
                ProcTheads.Clear();
                ProcTheads = null;
            }

            #region  释放资源
            // Walks a copy of the keys because entries are removed during the loop. A key whose
            // value is already null is skipped here and dropped by the Clear below.
            if (CmdResults != null && CmdResults.Count > 0)
            {
                List<string> keylst = CmdResults.Keys.ToList();
                for (int i = 0; i < keylst.Count; i++)
                {
                    if (CmdResults[keylst[i]] != null)
                    {
                        CmdResults[keylst[i]].result.Dispose();
                        CmdResults[keylst[i]].result = null;
                        CmdResults[keylst[i]] = null;
                        CmdResults.Remove(keylst[i]);
                    }
                }
                keylst.Clear();
                keylst = null;
            }
            // ai 资源
            aiTool.Dispose();

            // A fresh dictionary lets AddShmImg and later Init calls go on working after a Stop.
            CmdResults.Clear();
            CmdResults = new Dictionary<string, ICmd>();


            this._isRunning = false;
            if (TimeOutTitles != null)
                TimeOutTitles.Clear();
            // Left null; SegRun checks for null before reading it.
            TimeOutTitles = null;
            #endregion
        }

        /// <summary>
        /// Builds one ResultInfo with a slot for every channel configured for the position. Each
        /// non-null byte array becomes a Halcon image of the position's configured size, one
        /// channel or interleaved three-channel. The result is then handed to AddShmImg. The key
        /// uses the title up to its first '_': title "W123_A", position 2 and bigIndex 5 give
        /// "W123|2|5". Any exception drops the whole frame and is logged.
        /// </summary>
        public void AddProcImages(int bigIndex, int posIndex, string title, List<byte[]> ImagesData, int globalX = 0, int globalY = 0)
        {
            try
            {
                // Sets two global configuration flags on every call, so every component reading
                // AppCfg.Cfg sees them.
                AppCfg.Cfg.showTest = false;
                AppCfg.Cfg.procAll = true;
                AppLog.Info("处理请求：bigIndex:" + bigIndex + ",posIndex:" + posIndex + ",title:" + title);

                ResultInfo req = new ResultInfo();
                // Slot count comes from ChannelCount. If ImagesData holds more arrays than that,
                // the index below throws and the outer catch drops the frame.
                for (int i = 0; i < AppCfg.Cfg.CurrProduct.GetPos(posIndex).ChannelCount; i++)
                {
                    req.Imgs.Add(null);
                }
                string titlemake = title.Split('_')[0];
                req.KeyTitle = title;
                req.BigIndex = bigIndex;
                req.CmdIndex = titlemake + "|" + posIndex + "|" + bigIndex;
                req.CurrProduct = AppCfg.Cfg.CurrProduct;
                req.Pos = (InspectPos)posIndex;
                req.GlobalColumn = globalX;
                req.GlobalRow = globalY;

                for (int i = 0; i < ImagesData.Count; i++)
                {
                    if (ImagesData[i] != null)
                    {
                        int length = ImagesData[i].Length;
                        // The bytes are copied into unmanaged memory and back into a new array,
                        // which is then pinned. The Halcon image is built from that pinned array,
                        // which the finally block releases.
                        IntPtr unmanagedPointer = Marshal.AllocHGlobal(length);
                        Marshal.Copy(ImagesData[i], 0, unmanagedPointer, length);
                        byte[] showArray = new byte[length];
                        Marshal.Copy(unmanagedPointer, showArray, 0, length);
                        HalconDotNet.HImage image = new HalconDotNet.HImage();
                        image.GenEmptyObj();
                        GCHandle hObject = GCHandle.Alloc(showArray, GCHandleType.Pinned);
                        try
                        {
                            try
                            {
                                AppLog.Info($"DataLength:{ImagesData[i].Length},ShmWidth:{AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmWidth},shmHeight:{AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmHeight}");
                                IntPtr pObject = hObject.AddrOfPinnedObject();


                                // The buffer must hold width*height bytes for one channel, or
                                // width*height*3 bytes in blue-green-red order otherwise.
                                if (AppCfg.Cfg.CurrProduct.GetPos(posIndex).ImageChannelCount == 1)
                                {
                                    image.GenImage1("byte", AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmWidth,
                                              AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmHeight, pObject);
                                }
                                else
                                {
                                    // FromPixelData wraps the pinned buffer without copying it, so
                                    // the Mat is only valid while the buffer stays pinned.
                                    OpenCvSharp.Mat imgDecMat = OpenCvSharp.Mat.FromPixelData(
                                            AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmHeight,
                                            AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmWidth,
                                            OpenCvSharp.MatType.CV_8UC3,
                                            pObject);

                                    image.GenImageInterleaved(imgDecMat.Data, "bgr", AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmWidth,
                                        AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmHeight, -1, "byte", AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmWidth,
                                        AppCfg.Cfg.CurrProduct.GetPos(posIndex).ShmHeight, 0, 0, -1, 0);
                                    imgDecMat.Dispose();
                                }
                                #region 待处理图片，用于保存测试
                                // Test saving of received frames is skipped, with an error, when
                                // the title cannot be a folder name; otherwise the frame is
                                // written as a BMP.
                                if (AppCfg.Cfg.SaveNoChip && !IsFolderName(title))
                                {
                                    AppLog.Error("title 格式有误，跳过保存：" + title);
                                }
                                else if (AppCfg.Cfg.SaveNoChip)
                                {
                                    try
                                    {
                                        string path, fileName;
                                        // Hard-coded to D:, so disk is always "D" and the share
                                        // branch below is never reached from this path.
                                        path = @"D:/SoftData/AOIReceiveImages/" + title + "/";
                                        string disk = path.Split(':')[0];
                                        string diskPath = path.Split(':')[1];
                                        // The name is bigIndex, channel number and bigIndex again:
                                        // bigIndex 5 and channel 0 give "5-1-5.bmp" under
                                        // D:/SoftData/AOIReceiveImages/<title>/.
                                        fileName = bigIndex + "-" + (i + 1) + "-" + bigIndex + ".bmp";
                                        if (disk == "D" || disk == "d")
                                        {
                                            if (!System.IO.Directory.Exists(path))
                                            {
                                                System.IO.Directory.CreateDirectory(path);
                                            }
                                            image.WriteImage("bmp", 0, path + fileName);
                                        }
                                        else
                                        {
                                            using (SharedTool st = new SharedTool(CreateWaferPie.AccountName, CreateWaferPie.PassWord, CreateWaferPie.Address))
                                            {
                                                string spath = @"\\" + CreateWaferPie.Address + @"\" + disk;
                                                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(spath);
                                                if (dir.Exists)
                                                {
                                                    if (!System.IO.Directory.Exists(spath + diskPath))
                                                    {
                                                        System.IO.Directory.CreateDirectory(spath + diskPath);
                                                    }
                                                    image.WriteImage("bmp", 0, spath + diskPath + fileName);
                                                }
                                                st.Dispose();
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        AppLog.Error(e.ToString());
                                    }
                                }
                                #endregion
                                // The slot is filled only after conversion succeeds. A failed
                                // conversion leaves it null, and CheckCmd then holds the frame
                                // back if that channel is enabled.
                                req.Imgs[i] = image;

                            }
                            catch (Exception e)
                            {
                                AppLog.Error("byte数组转换为Himage出错：" + e.ToString());
                            }
                        }
                        finally
                        {
                            // Runs even when conversion failed, so the pin and the unmanaged copy
                            // never outlive one channel.
                            hObject.Free();
                            showArray = null;
                            Marshal.FreeHGlobal(unmanagedPointer);
                        }
                    }
                    else
                    {
                        req.Imgs[i] = null;
                    }
                }
                // The command key matches req.CmdIndex, so AddShmImg merges later channels of the
                // same frame into one entry.
                ICmd cmd = new ICmd(req);
                cmd.title = titlemake;
                cmd.result.WaferTitle = titlemake;
                cmd.result.BigIndex = bigIndex;
                cmd.CmdIndex = titlemake + "|" + posIndex + "|" + bigIndex;
                this.AddShmImg(cmd);
            }
            catch (Exception e)
            {
                Sense.Client.SDK.Logger.LogError(e.ToString(), null);
            }
        }


        /// <summary>
        /// Builds a flat-field image from a raw frame and writes it as field_1.tiff, the file Init
        /// loads for channel 1, under "&lt;id&gt;/PosN/" only if that folder already exists. The
        /// median_size and target_gray arguments are ignored in favour of the position's
        /// configuration. It returns false when an error was logged.
        /// </summary>
        public bool CalField(byte[] image_src, int posIndex, int image_channel, int width, int height, int target_width, int target_height, int median_size = 109, int target_gray = 0)
        {
            // Starts true and turns false only when an exception is caught, including failures
            // inside the Halcon overload. That overload logs its own errors and returns false, and
            // that false value is ignored here.
            bool ret = true;
            HalconDotNet.HImage src = new HalconDotNet.HImage();
            src.GenEmptyObj();
            GCHandle hSrc = default(GCHandle);
            try
            {
                // Pinned only while the source image is built; Free follows as soon as Halcon has
                // its own image.
                hSrc = GCHandle.Alloc(image_src, GCHandleType.Pinned);
                IntPtr unmanagedSrc = hSrc.AddrOfPinnedObject();
                if (image_channel == 1)
                {
                    src.GenImage1("byte", width, height, unmanagedSrc);
                }
                else
                {


                    OpenCvSharp.Mat imgDecMat = OpenCvSharp.Mat.FromPixelData(
                            height,
                            width,
                            OpenCvSharp.MatType.CV_8UC3,
                            unmanagedSrc);

                    src.GenImageInterleaved(imgDecMat.Data, "bgr", width,
                        height, -1, "byte", width,
                        height, 0, 0, -1, 0);
                    imgDecMat.Dispose();
                }
                hSrc.Free();

                HalconDotNet.HImage fieldImg = new HalconDotNet.HImage();
                HalconDotNet.HImage dstImg = new HalconDotNet.HImage();
                CalField(src, target_width, target_height, out fieldImg, out dstImg, AppCfg.Cfg.CurrProduct.GetPos(posIndex).FieldMdeianSize, AppCfg.Cfg.CurrProduct.GetPos(posIndex).FieldTargetGray);
                string path, fileName;
                // Relative to the working directory, the same folder Init reads from. Nothing is
                // written if the folder does not exist, and the method still returns true.
                path = CurrProduct.id + "/Pos" + posIndex + "/";
                fileName = "field_1.tiff";
                if (System.IO.Directory.Exists(path))
                {
                    fieldImg.WriteImage("tiff", 0, path + fileName);
                }
                if (fieldImg != null)
                    fieldImg.Dispose();
                if (dstImg != null)
                    dstImg.Dispose();
            }
            catch (Exception e)
            {
                // An exception before Free leaves the buffer pinned, so it is freed here.
                if (hSrc.IsAllocated)
                    hSrc.Free();
                AppLog.Error("平场矫正出错：" + e.ToString());
                ret = false;
            }
            src.Dispose();

            return ret;
        }
        /// <summary>
        /// Builds a Halcon image from the buffer in the same way as ApplyField, then defers to the
        /// image overload. Returns false on any error.
        /// </summary>
        public bool CheckMaterial(byte[] image_src, int posIndex, int image_channel, int width, int height)
        {
            HalconDotNet.HImage src = new HalconDotNet.HImage();
            src.GenEmptyObj();
            try
            {
                GCHandle hSrc = GCHandle.Alloc(image_src, GCHandleType.Pinned);
                IntPtr unmanagedSrc = hSrc.AddrOfPinnedObject();
                if (image_channel == 1)
                {
                    src.GenImage1("byte", width, height, unmanagedSrc);
                }
                else
                {
                    OpenCvSharp.Mat imgDecMat = OpenCvSharp.Mat.FromPixelData(
                       height,
                       width,
                       OpenCvSharp.MatType.CV_8UC3,
                       unmanagedSrc);

                    src.GenImageInterleaved(imgDecMat.Data, "bgr", width,
                        height, -1, "byte", width,
                        height, 0, 0, -1, 0);
                    imgDecMat.Dispose();
                }
                hSrc.Free();
                bool res = CheckMaterial(src, posIndex, image_channel, width, height);
                if (src != null)
                    src.Dispose();
                return res;
            }
            catch (Exception e)
            {
                AppLog.Error("检查有无小料出错：" + e.ToString());
            }
            return false;

        }
        public bool CheckMaterial(HalconDotNet.HImage image_src, int posIndex, int image_channel, int width, int height)
        {
            try
            {
                // Counts pixels whose gray value lies within the position's lower and upper
                // material thresholds. The result is true when their share of the image is above
                // CheckMaterialRate: an area of 300000 in a 1000 by 1000 image gives 0.3.
                HalconDotNet.HRegion reg = image_src.Threshold(AppCfg.Cfg.CurrProduct.GetPos(posIndex).CheckMaterialThreDown, AppCfg.Cfg.CurrProduct.GetPos(posIndex).CheckMaterialThreUp);
                // width*height is integer arithmetic, and the area is divided by a value that is
                // never checked for zero.
                if ((reg.Area[0].D / (width * height)) > AppCfg.Cfg.CurrProduct.GetPos(posIndex).CheckMaterialRate)
                {
                    reg.Dispose();
                    return true;
                }

                if (reg != null)
                    reg.Dispose();
            }
            catch (Exception e)
            {
                AppLog.Error("检查有无小料出错：" + e.ToString());
            }
            return false;
        }
        /// <summary>
        /// Builds a per-row gain image. The source is converted to gray and smoothed with a median
        /// filter median_size wide and 1 high. It is then shrunk to one column with one value per
        /// row. Each row's gain, in percent, is the target gray divided by the row value, times
        /// 100. The gain column is stretched to the target size, and image_dst is the gray source
        /// stretched to that size and multiplied by the gains times 0.01. Returns false for a null
        /// or uninitialised source and on errors.
        /// </summary>
        public bool CalField(HalconDotNet.HImage image_src, int target_width, int target_height, out HalconDotNet.HImage image_field, out HalconDotNet.HImage image_dst, int median_size = 150, int target_gray = 0)
        {


            image_field = new HalconDotNet.HImage();
            image_dst = new HalconDotNet.HImage();
            try
            {
                if (image_src == null || !image_src.IsInitialized())
                {
                    return false;
                }

                HalconDotNet.HImage img_gray = image_src.Rgb1ToGray();
                HalconDotNet.HImage img_rectmedian = img_gray.MedianRect(median_size, 1);
                img_rectmedian.GetImageSize(out int imageWidth, out int imageHeight);

                // The one-column image has one pixel per row, so rows and columns below list each
                // row once, all in column 0.
                HalconDotNet.HImage zoomImg = img_rectmedian.ZoomImageSize(1, imageHeight, "constant");
                HalconDotNet.HRegion zoomReg = zoomImg.GetDomain();

                zoomReg.GetRegionPoints(out HalconDotNet.HTuple rows, out HalconDotNet.HTuple columns);
                HalconDotNet.HTuple zoomValues = zoomImg.GetGrayval(rows, columns);

                double targetGray;
                if (target_gray > 0)
                {
                    targetGray = target_gray;
                }
                else
                {
                    // Without an explicit target, the target is the maximum minus a third of the
                    // gray range. It is measured on the median image within the one-column domain,
                    // which is column 0. With a maximum of 200 and a minimum of 80 the range is
                    // 120, giving a target of 160.
                    img_rectmedian.MinMaxGray(zoomReg, 0, out double min, out double max, out double range);
                    targetGray = max - range / 3;
                }
                HalconDotNet.HOperatorSet.TupleGenConst(rows.Length, targetGray, out HalconDotNet.HTuple derValues);
                HalconDotNet.HTuple levelRate = zoomValues.TupleDiv(derValues);
                HalconDotNet.HOperatorSet.TupleGenConst(levelRate.TupleLength(), (double)100, out HalconDotNet.HTuple hundredHTuple);
                // Gain in percent is 100 divided by row value over target. A row at 80 against a
                // target of 160 has a rate of 0.5 and stores 200, and MultImage with 0.01 later
                // doubles that row.
                HalconDotNet.HTuple levelRate100 = hundredHTuple.TupleDiv(levelRate);
                image_field.GenImageConst("byte", 1, imageHeight);//用这个作为同样高度的单次宽度，保证两张图的高度一样
                image_field.SetGrayval(rows, columns, levelRate100);
                // Stretching the one-column gain image to the target width gives every pixel in a
                // row that row's gain.
                HalconDotNet.HImage imageField = image_field.ZoomImageSize(target_width, target_height, "constant");
                if (image_field != null)
                    image_field.Dispose();
                // The clone replaces the one-column image already disposed, so the caller receives
                // the full-size gain image.
                image_field = imageField.Clone();

                if (imageField != null)
                    imageField.Dispose();
                imageField = img_gray.ZoomImageSize(target_width, target_height, "constant");
                if (image_dst != null)
                    image_dst.Dispose();
                // Pixel times gain times 0.01: a stretched gray value of 80 in a row with gain 200
                // becomes 160.
                image_dst = imageField.MultImage(image_field, 0.01, 0);

                if (img_gray != null)
                    img_gray.Dispose();
                if (zoomImg != null)
                    zoomImg.Dispose();
                if (imageField != null)
                    imageField.Dispose();
                if (img_rectmedian != null)
                    img_rectmedian.Dispose();
                if (zoomReg != null)
                    zoomReg.Dispose();
                if (rows != null)
                    rows.Dispose();
                if (columns != null)
                    columns.Dispose();
                if (zoomValues != null)
                    zoomValues.Dispose();
                if (derValues != null)
                    derValues.Dispose();
                if (levelRate != null)
                    levelRate.Dispose();
                if (hundredHTuple != null)
                    hundredHTuple.Dispose();
                if (levelRate100 != null)
                    levelRate100.Dispose();
            }
            catch (Exception e)
            {
                AppLog.Error(string.Concat($"计算标准平场矫正图片出错：target_width={target_width},target_height={target_height}", e.ToString()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将平场添加至
        /// </summary>
        /// <param name="image_src"></param>
        /// <param name="posIndex">当前工位序号，表示平场中的list下标</param>
        /// <param name="channel_index">记录通道信息</param>
        /// <param name="image_channel">当前图像的通道数，通常灰度图为1，彩色为3</param>
        /// <param name="width">平场图像文件读取时的宽，实际在初始化处已经设为了料片图片宽*料长pixelsize（微米）= 料片实际宽=图像高度</param>
        /// <param name="height">平场图像文件读取时的高，实际在初始化处已经设为了料片图片高*料宽（自己想想变换之后获取图像时读取到的高要作为宽）</param>
        /// <param name="image_field"></param>
        /// <returns></returns>
        public bool ApplyField(byte[] image_src, int posIndex, int channel_index, int image_channel, int width, int height, out byte[] image_field)
        {

            // Stays false unless the Halcon overload succeeds. The output buffer is allocated
            // before the try, so a caller always gets a zero-filled buffer of
            // width*height*image_channel bytes, even on failure.
            bool ret = false;
            HalconDotNet.HImage src = new HalconDotNet.HImage();
            src.GenEmptyObj();
            image_field = new byte[width * height * image_channel];
            try
            {
                GCHandle hSrc = GCHandle.Alloc(image_src, GCHandleType.Pinned);
                IntPtr unmanagedSrc = hSrc.AddrOfPinnedObject();
                if (image_channel == 1)
                {
                    src.GenImage1("byte", width, height, unmanagedSrc);
                }
                else
                {

                    OpenCvSharp.Mat imgDecMat = OpenCvSharp.Mat.FromPixelData(
                            height,
                            width,
                            OpenCvSharp.MatType.CV_8UC3,
                            unmanagedSrc);

                    src.GenImageInterleaved(imgDecMat.Data, "bgr", width,
                        height, -1, "byte", width,
                        height, 0, 0, -1, 0);
                    imgDecMat.Dispose();
                }
                hSrc.Free();

                HalconDotNet.HImage himage = new HalconDotNet.HImage();//定义一张平场图像
                // Disposed at once because the out parameter of the call below replaces it.
                himage.Dispose();//释放句柄
                // The return value is not checked before reading pixels. After a failure himage
                // holds no image, the pointer call throws, and the catch logs it.
                ret = ApplyField(src, out himage, posIndex, channel_index);

                if (image_channel == 1)
                {
                    // The copy assumes the corrected image is still width by height, which holds
                    // when the stored flat-field image has the same size as the input.
                    IntPtr pointer = himage.GetImagePointer1(out string type, out int wid, out int hei);
                    Marshal.Copy(pointer, image_field, 0, width * height * image_channel);
                }
                else
                {
                    // The colour result goes back packed as B, G, R, the layout the input came in.
                    himage.GetImagePointer3(out IntPtr red, out IntPtr green, out IntPtr blue, out string type, out int wid, out int hei);
                    // The three plane Mats wrap Halcon's own memory without copying. Merge then
                    // copies them into one interleaved Mat, which is copied into the output array.
                    OpenCvSharp.Mat imgBgr = new OpenCvSharp.Mat();
                    OpenCvSharp.Mat[] planes = { OpenCvSharp.Mat.FromPixelData(hei, wid, OpenCvSharp.MatType.CV_8UC1, blue),
                        OpenCvSharp.Mat.FromPixelData(hei, wid, OpenCvSharp.MatType.CV_8UC1, green),
                        OpenCvSharp.Mat.FromPixelData(hei, wid, OpenCvSharp.MatType.CV_8UC1, red) };
                    OpenCvSharp.Cv2.Merge(planes, imgBgr);
                    Marshal.Copy(imgBgr.Data, image_field, 0, width * height * image_channel);
                    imgBgr.Dispose();
                    foreach (OpenCvSharp.Mat plane in planes) plane.Dispose();
                }

                himage.Dispose();
            }
            catch (Exception e)
            {
                AppLog.Error(string.Concat($"平场矫正出错：posIndex={posIndex},channel_index={channel_index},image_channel={image_channel},width={width},height={height},length={image_src.Length}" , e.ToString()));
            }
            src.Dispose();

            return ret;
        }

        /// <summary>
        /// Multiplies each pixel by the stored gain for this position and channel times 0.01: a
        /// source value of 120 with a gain of 150 gives 180. A position missing from the table, or
        /// a channel stored as null, throws inside the try. The catch logs it and returns false
        /// with a disposed output image.
        /// </summary>
        public bool ApplyField(HalconDotNet.HImage image_src, out HalconDotNet.HImage image_field, int posIndex = 1, int channel_index = 0)
        {
            image_field = new HalconDotNet.HImage();
            try
            {
                if (image_src == null || !image_src.IsInitialized())
                {
                    return false;
                }
                //平场矫正本质是对图片像素值进行缩小或放大处理
                image_field = image_src.MultImage(paramFile.FieleImages[posIndex][channel_index], 0.01, 0);
            }
            catch (Exception e)
            {
                AppLog.Error(string.Concat($"应用平场矫正出错：posIndex={posIndex},channel_index={channel_index},", e.ToString()));
                AppLog.Error($"Count:{paramFile.FieleImages.Count}, Key:  {paramFile.FieleImages.Keys}");

                image_field.Dispose();
                return false;
            }
            return true;
        }
        /// <summary>
        /// First arrival of a key stores the command. A repeat arrival copies only its non-null
        /// channels into the stored entry, so a frame's channels may come in over several calls.
        /// CheckCmd always looks at the stored entry, so it sees the merged set.
        /// </summary>
        public void AddShmImg(ICmd cmd)
        {

            lock (CreateWaferPie.locker1)
            {
                if (CmdResults.ContainsKey(cmd.CmdIndex) == false)
                {
                    CmdResults.Add(cmd.CmdIndex, cmd);
                }
                else
                {
                    for (int i = 0; i < cmd.result.Imgs.Count; i++)
                    {
                        if (cmd.result.Imgs[i] != null)
                        {
                            CmdResults[cmd.CmdIndex].result.Imgs[i] = cmd.result.Imgs[i];
                        }
                    }
                }
            }

            // sw is created in Init, so calling this before Init throws here, after the command
            // has already been stored.
            this.sw.Restart();
            this.CheckCmd(CmdResults[cmd.CmdIndex]);
        }

        /// <summary>
        /// Queues the frame for segmentation only when every channel enabled in LightModelEnables
        /// has an image. With enables [true, false, true], images [a, null, c] qualify, and [a, b,
        /// null] wait for a later call that fills slot 3. A complete frame is dropped without a log
        /// when no worker pool exists.
        /// </summary>
        private void CheckCmd(ICmd cmd)
        {
            bool isAllActive = true;

            for (int i = 0; i < cmd.result.Imgs.Count; i++)
            {
                if (currProduct.GetPos((int)cmd.result.Pos).LightModelEnables[i] && cmd.result.Imgs[i] == null)
                {

                    AppLog.Error("通道" + (i + 1) + "空,Count:" + cmd.result.Imgs.Count + ",title:" + cmd.title + ",bigIndex:" + cmd.result.BigIndex);
                    isAllActive = false;
                    break;
                }

            }
            if (isAllActive)
            {
                if (this.ProcTheads != null && this.ProcTheads.Count > 0)
                {
                    this.AddReq(cmd.CmdIndex);
                    this.Notify();
                    AppLog.Info("通知处理,料型ID:" + currProduct.id + ",ImgsCount:" + cmd.result.Imgs.Count + ",title:" + cmd.result.WaferTitle + ",bigIndex:" + cmd.result.BigIndex);
                }

            }
        }
        /// <summary>
        /// 小图分割后的回调处理函数
        /// </summary>
        /// <param name="result"></param>
        private void OnResultProcDone(ResultInfo result)
        {
            // Each worker calls this once per finished strip. The key, frame index and strip index
            // come from the fields SegRun set on the strip.
            string cmdIndex = result.CmdIndex;
            int bigIndex = result.BigIndex;
            int segIndex = result.SegIndex;
            bool isOk = false;

            try
            {
                AppLog.Info($"处理完成,CmdIndex:{cmdIndex},BigIndex:{bigIndex},SegIndex:{result.SegIndex}");

                // The whole merge runs under locker, so strips of one frame finishing on different
                // workers add to the shared lists one at a time.
                lock (CreateWaferPie.locker)
                {
                    ResultInfo prs = CmdResults[cmdIndex].result;

                    //添加到缺陷列表
                    prs.SegProcDoneCount++;
                    // The done count grows by one per callback and completion is tested as count
                    // >= numSeg. With ten strips, the tenth callback completes the frame. The flag
                    // is set before merging, so a merge that throws still lets the finally block
                    // complete the frame.
                    CmdResults[cmdIndex].result.SegProcDone[segIndex] = true;
                    //判断某个料号的所有小图是否已经处理完成
                    isOk = CmdResults[cmdIndex].result.SegProcDoneCount >= numSeg;
                    //合并缺陷坐标
                    if (result.DefectResults != null && result.DefectResults.Count > 0)
                    {
                        // The translation adds the strip's global row and column, which reverses
                        // the shift SegRun applied. A defect at columns 10 to 30 in the strip
                        // starting at column 1228 ends up at 1238 to 1258.
                        HalconDotNet.HHomMat2D homMat2D = new HalconDotNet.HHomMat2D();
                        homMat2D.VectorAngleToRigid(0, 0, 0, result.GlobalRow, result.GlobalColumn, 0);
                        foreach (DefectResult item in result.DefectResults)
                        {
                            if (item == null)
                                continue;
                            item.Row1 += result.GlobalRow;
                            item.Row2 += result.GlobalRow;
                            item.Column1 += result.GlobalColumn;
                            item.Column2 += result.GlobalColumn;
                            if (item.Region != null && item.Region.IsInitialized() == true)
                            {
                                HalconDotNet.HRegion newReion = item.Region.AffineTransRegion(homMat2D, "nearest_neighbor");
                                item.Region.Dispose();
                                item.Region = newReion;
                            }
                        }
                        CmdResults[cmdIndex].result.DefectResults.AddRange(result.DefectResults);
                    }
                    // Particle positions use X for column and Y for row and are shifted by the
                    // same offset. The list is enumerated without a null check.
                    foreach (ParticleResult item in result.ParticleResults)
                    {
                        item.X += result.GlobalColumn;
                        item.Y += result.GlobalRow;
                    }
                    CmdResults[cmdIndex].result.ParticleResults.AddRange(result.ParticleResults);
                }

                // When text saving is on, every strip callback enqueues the particle text
                // collected so far, under the same path and name, so the writer writes it once per
                // strip.
                if (AppCfg.Cfg.saveTxt && !IsFolderName(CmdResults[cmdIndex].result.WaferTitle))
                {
                    AppLog.Error("title 格式有误，跳过保存：" + CmdResults[cmdIndex].result.WaferTitle);
                }
                else if (AppCfg.Cfg.saveTxt)
                {
                    //保存传输给2D坐标文本
                    string stxt = CmdResults[cmdIndex].result.GetParticleStr();
                    // Relative path under the configured disk; TryWrite puts "D:" or the share
                    // root in front of it.
                    string path = @"/npy_path/pos_set/" + CmdResults[cmdIndex].result.WaferTitle + @"/";
                    TxtItem item = new TxtItem(stxt, ((int)CmdResults[cmdIndex].result.Pos) + "-" + CmdResults[cmdIndex].result.BigIndex, path);
                    this.AddTxt(item);
                }
            }
            catch (Exception e)
            {
                AppLog.Error(e.ToString());
            }
            finally
            {
                //判断所有料型图都计算完才进行后续判定
                if (isOk)
                {




                    // With a per-command handler, the result goes to that handler and is not
                    // disposed. The entry is only removed, so the handler takes over the result.
                    if (CmdResults[cmdIndex].InspectDoneEvent != null)
                    {


                        CmdResults[cmdIndex].InspectDoneEvent(bigIndex, CmdResults[cmdIndex].result);
                        AppLog.Info("大图：" + CmdResults[cmdIndex].result.CmdIndex + "，界面显示结果传输完成,未释放");
                        lock (CreateWaferPie.locker1)
                        {
                            CmdResults.Remove(cmdIndex);
                        }
                    }

                    else
                    {

                        lock (CreateWaferPie.locker1)
                        {
                            #region 发送结果(修改前的相对坐标)
                            // The BigResult is built from the merged result. Defect coordinates
                            // are already in frame space, and adding the frame's GlobalRow and
                            // GlobalColumn moves them to global space: a Column1 of 1238 with
                            // globalX 5000 becomes 6238.
                            BigResult bigResult = new BigResult();
                            bigResult = CmdResults[cmdIndex].result.GetBigResult();
                            bigResult.BigIndex = CmdResults[cmdIndex].result.BigIndex;
                            bigResult.PosIndex = (int)CmdResults[cmdIndex].result.Pos;
                            bigResult.Title = CmdResults[cmdIndex].result.KeyTitle;
                            foreach (var item in bigResult.DefectLst)
                            {
                                if (item == null)
                                    continue;
                                item.GlobalRow1 = item.Row1 + CmdResults[cmdIndex].result.GlobalRow;
                                item.GlobalColumn1 = item.Column1 + CmdResults[cmdIndex].result.GlobalColumn;
                                item.GlobalRow2 = item.Row2 + CmdResults[cmdIndex].result.GlobalRow;
                                item.GlobalColumn2 = item.Column2 + CmdResults[cmdIndex].result.GlobalColumn;
                            }
                            // Invoked under locker1, so a slow handler holds up AddShmImg and
                            // every other completion.
                            if (ImageProcDoneEvent != null)
                            {
                                ImageProcDoneEvent(CmdResults[cmdIndex].result.BigIndex, (int)CmdResults[cmdIndex].result.Pos,
                                    CmdResults[cmdIndex].result.KeyTitle, bigResult);
                            }
                            AppLog.Info("大图：" + CmdResults[cmdIndex].result.CmdIndex + "，结果传输完成,已释放");
                            //发送成功后 释放result 和cmd
                            CmdResults[cmdIndex].result.Dispose();
                            // The result is disposed and the entry removed only after the event
                            // returns, so handlers must copy anything they need from the result.
                            CmdResults[cmdIndex].result = null;
                            CmdResults[cmdIndex] = null;
                            CmdResults.Remove(cmdIndex);
                            AppLog.Info("CmdResults 剩余数量：" + CmdResults.Count);
                        }
                        #endregion
                    }

                }
            }

        }

        /// <summary>
        /// Row-map completion handler. It stores each row's map under its row index, then counts.
        /// The frame finishes when ProcCount reaches the number of entries in SmallsByRow after
        /// this row is set. Finishing means queueing result text, saving chip images and full
        /// images, and then delivering the result the same way OnResultProcDone does.
        /// </summary>
        private void OnSmallMapProcDone(SmallInfoMap smalls)
        {
            this.sw.Restart();
            int bigIndex = smalls.BigIndex;
            string cmdIndex = smalls.CmdIndex;
            try
            {
                AppLog.Debug("大图：" + bigIndex + ",RowIndex:" + smalls.RowIndex + "处理完成,耗时:" + smalls.ProcTime);
                if (CmdResults.ContainsKey(cmdIndex))
                {
                    int rowIndex = smalls.RowIndex;
                    lock (CreateWaferPie.locker1)
                    {
                        CmdResults[cmdIndex].result.SmallsByRow[rowIndex] = smalls;
                        CmdResults[cmdIndex].result.ProcCount++;
                    }

                    // Checked after the lock is released, so two row callbacks that arrive close
                    // together can both pass this test.
                    if (CmdResults[cmdIndex].result.ProcCount >= CmdResults[cmdIndex].result.SmallsByRow.Count)
                    {
                        CmdResults[cmdIndex].result.ProcTime = (int)CmdResults[cmdIndex].result.tk.GetTime();
                        AppLog.Info("Title:" + CmdResults[cmdIndex].result.WaferTitle + "，大图：" + cmdIndex + "，处理完成。" + "耗时:" + CmdResults[cmdIndex].result.ProcTime);
                        int posIndex = (int)CmdResults[cmdIndex].result.Pos;

                        try
                        {
                            bool titleIsFolderName = IsFolderName(CmdResults[cmdIndex].result.WaferTitle);
                            if (titleIsFolderName)
                            {
                                // Two text items per frame: the result text under pos_set, and an
                                // empty file of the same name under index. Both are written only
                                // when the title is a valid folder name.
                                string stxt = CmdResults[cmdIndex].result.GetSendStr(true);
                                string path = @"/npy_path/pos_set/" + CmdResults[cmdIndex].result.WaferTitle + @"/";
                                TxtItem item = new TxtItem(stxt, (int)CmdResults[cmdIndex].result.Pos + "-" + CmdResults[cmdIndex].result.BigIndex, path);
                                this.AddTxt(item);
                                AppLog.Info(bigIndex + ".txt------>");

                                string indexPath = @"/npy_path/index/" + CmdResults[cmdIndex].result.WaferTitle + @"/";
                                TxtItem indexItem = new TxtItem("", (int)CmdResults[cmdIndex].result.Pos + "-" + CmdResults[cmdIndex].result.BigIndex, indexPath);
                                this.AddTxt(indexItem);
                            }
                            else
                            {
                                AppLog.Error("title 格式有误，跳过保存：" + CmdResults[cmdIndex].result.WaferTitle);
                            }
                            if (AppCfg.Cfg.save_ng || AppCfg.Cfg.save_ok)
                            {
                                try
                                {
                                    AppLog.Info("小图保存开始");
                                    // chipIndex counts every chip in every row, including OK chips
                                    // that are skipped, so a file name using it reflects the
                                    // chip's place in the frame.
                                    int chipIndex = 0;
                                    int okChipCount = 0;
                                    int savedCount = 0;
                                    bool anySaved = false;
                                    bool anyChipImage = false;
                                    // Rows are read as keys 1 through Count, so SmallsByRow is
                                    // assumed to be keyed from 1 with no gaps.
                                    for (int r = 1; r <= CmdResults[cmdIndex].result.SmallsByRow.Count; r++)
                                    {
                                        smalls = CmdResults[cmdIndex].result.SmallsByRow[r];

                                        if (smalls.SmallInfos == null || smalls.SmallInfos.Count <= 0) continue;
                                        for (int c = 0; c < smalls.SmallInfos.Count; c++)
                                        {
                                            chipIndex++;

                                            // OK chips beyond save_ok_count are skipped; okChipCount
                                            // counts only OK chips.
                                            if (smalls.SmallInfos[c].defectID == currProduct.OKClassID())
                                            {
                                                okChipCount++;
                                                // OK chips are saved only while save_ok is on and
                                                // their count is within save_ok_count: with a limit
                                                // of 3, the fourth OK chip and those after it are
                                                // skipped. Chips of other classes are saved whenever
                                                // this block runs, whatever save_ng is.
                                                if (okChipCount > AppCfg.Cfg.save_ok_count || !AppCfg.Cfg.save_ok)
                                                    continue;
                                            }
                                            for (int i = 0; i < smalls.SmallInfos[c].Imgs.Count; i++)
                                            {
                                                if (smalls.SmallInfos[c].Imgs[i] != null)
                                                {
                                                    //此时表示 并且图片不为空，接下来进行小图保存
                                                    anyChipImage = true;
                                                    HalconDotNet.HImage img = smalls.SmallInfos[c].Imgs[i];
                                                    string pos = "Pos" + (int)CmdResults[cmdIndex].result.Pos;
                                                    string waferTitle = CmdResults[cmdIndex].result.WaferTitle;
                                                    try
                                                    {
                                                        // Only the part of the title before the first '_' is
                                                        // used in folder and file names.
                                                        waferTitle = CmdResults[cmdIndex].result.WaferTitle.Split('_')[0];
                                                    }
                                                    catch (Exception)
                                                    {
                                                        AppLog.Error("title 传入格式有误！" + CmdResults[cmdIndex].result.WaferTitle);
                                                    }
                                                    if (!IsFolderName(waferTitle))
                                                    {
                                                        AppLog.Error("title 格式有误，跳过保存：" + waferTitle);
                                                        // Skips only this channel of this chip; the loop
                                                        // goes on with the next channel.
                                                        continue;
                                                    }


                                                    string save = AppCfg.Cfg.save_path;//后面要拼接存储位置作为前缀
                                                    //检查路径
                                                    string[] parts = save.Split(':');
                                                    // For the D disk the full configured path is kept.
                                                    // For another disk, only the part after the colon is
                                                    // kept and later placed under the share: "E:\Images"
                                                    // becomes "\\Address\E\Images". A path with no colon
                                                    // is taken as both disk and folder.
                                                    save = parts.LastOrDefault();
                                                    string disk = parts.FirstOrDefault();
                                                    if (disk == "D" || disk == "d")
                                                    {
                                                        save = AppCfg.Cfg.save_path;
                                                    }

                                                    // Picks the folder layout. For example, title and
                                                    // position with defect class give
                                                    // "<save>\W123\Pos2\4\" for defect ID 4.
                                                    if (currProduct.SaveType == SaveNGType.区分Title)
                                                    {
                                                        save = save + @"\" + waferTitle + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分Title工位缺陷类别)
                                                    {
                                                        save = save + @"\" + waferTitle + @"\" + pos + @"\" + smalls.SmallInfos[c].defectID + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分工位缺陷类别)
                                                    {
                                                        save = save + @"\" + pos + @"\" + smalls.SmallInfos[c].defectID + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分工位)
                                                    {
                                                        save = save + @"\" + pos + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分Title工位缺陷名称)
                                                    {
                                                        save = save + @"\" + waferTitle + @"\" + pos + @"\" + smalls.SmallInfos[c].defectID + "_" + currProduct.GetNGClassName(smalls.SmallInfos[c].defectID) + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分Title工位缺陷拼音名称)
                                                    {
                                                        // The class name is converted to pinyin for the
                                                        // folder name, and the class named 良品 is written as
                                                        // OK.
                                                        string NGClassName = PingYinHelper.ConvertToAllSpell(currProduct.GetNGClassName(smalls.SmallInfos[c].defectID));
                                                        if (currProduct.GetNGClassName(smalls.SmallInfos[c].defectID) == "良品")
                                                        {
                                                            NGClassName = "OK";
                                                        }
                                                        save = save + @"\" + waferTitle + @"\" + pos + @"\" + smalls.SmallInfos[c].defectID + "_" + NGClassName + @"\";
                                                    }
                                                    else if (currProduct.SaveType == SaveNGType.区分Title光颜色)
                                                    {
                                                        //明场1白2蓝
                                                        save = save + @"\" + waferTitle;
                                                        // Channel index 0 is filed under 白光 and every other
                                                        // channel under 蓝光.
                                                        string lightName = i == 0 ? "白光" : "蓝光";
                                                        save = save + @"\" + lightName + @"\";
                                                    }
                                                    if (i == 2 && CurrProduct.GetPos(posIndex).saveLastChannel)
                                                    {
                                                        // Replaces the whole folder, dropping save_path and
                                                        // the title, with a fixed folder plus today's date
                                                        // as yyyyMMdd. It starts with a backslash, so it is
                                                        // rooted at the current drive, or at the share root
                                                        // on other disks.
                                                        save = @"\通道3\" + DateTime.Now.ToString("yyyyMMdd") + @"\";
                                                    }
                                                    string fileName = "";
                                                    // The pattern's text is used both as the file
                                                    // extension and as the format handed to WriteImage.
                                                    string format = CurrProduct.Partten.ToString();
                                                    if (CurrProduct.SaveMode == SaveNGMode.channel123)//Main
                                                    {
                                                        // Position, frame index, row, chip number within the
                                                        // row and channel: Pos2, bigIndex 5, row 3, fourth
                                                        // chip and channel 1 give "Pos2-5-3x4-1.<format>".
                                                        fileName = pos + "-" + "" + bigIndex + "" + "-" + "" + r + "" + "x" + "" + (c + 1) + "-"
                                                    + "" + (i + 1) + "" + "." + format;
                                                    }
                                                    else if (CurrProduct.SaveMode == SaveNGMode.channelabc)
                                                    {
                                                        System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                                                        // The ASCII value 97 plus the channel index gives a,
                                                        // b and c for channels 0, 1 and 2, so the name ends
                                                        // "_a.<format>" for the first channel.
                                                        byte[] byteArray = new byte[] { (byte)(97 + i) };
                                                        string channelLetter = asciiEncoding.GetString(byteArray);
                                                        fileName = pos + "-" + "" + bigIndex + "" + "-" + "" + r + "" + "x" + "" + (c + 1) + ""
                                                                + "_" + channelLetter + "." + format;
                                                    }
                                                    else if (CurrProduct.SaveMode == SaveNGMode.titleBigindex123)
                                                    {
                                                        // Title, position, frame index, chip number over the
                                                        // whole frame and channel:
                                                        // "W123-Pos2-5-17-1.<format>" for the seventeenth
                                                        // chip.
                                                        fileName = waferTitle + "-" + "" + pos + "" + "-" + "" + bigIndex + "" + "-"
                                                       + "" + chipIndex + "" + "-" + "" + (i + 1) + "" + "." + format;
                                                    }
                                                    else if (CurrProduct.SaveMode == SaveNGMode.titleBigindexabc)
                                                    {
                                                        System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
                                                        byte[] byteArray = new byte[] { (byte)(97 + i) };
                                                        string channelLetter = asciiEncoding.GetString(byteArray);
                                                        fileName = waferTitle + "-" + "" + pos + "" + "-" + "" + bigIndex + "" + "-" + "" + chipIndex + ""
                                                                + "_" + channelLetter + "." + format;
                                                    }
                                                    else if (CurrProduct.SaveMode == SaveNGMode.titleBigindexPosReverse)
                                                    {

                                                        string index = CmdResults[cmdIndex].result.BigIndex.ToString().PadLeft(2, '0');

                                                        if (posIndex == 2)
                                                        {
                                                            int sizeInDisk = 6;
                                                            int resultBigIndex = CmdResults[cmdIndex].result.BigIndex;
                                                            // For position 2 the index is reversed within groups
                                                            // of six. bigIndex 1 is in group 1 and becomes
                                                            // 6*1+1-1 = 6, and bigIndex 6 becomes 1. bigIndex 7
                                                            // is in group 2 and becomes 6*3+1-7 = 12. The result
                                                            // is padded to two digits.
                                                            int groupNo = (resultBigIndex - 1) / sizeInDisk + 1;
                                                            index = (sizeInDisk * (groupNo * 2 - 1) + 1 - resultBigIndex).ToString().PadLeft(2, '0');
                                                        }

                                                        // The final name segment is "2" for position 1 and
                                                        // "1" for every other position.
                                                        string light = CmdResults[cmdIndex].result.Pos == InspectPos.Pos1 ? "2" : "1";

                                                        fileName = waferTitle + "-" + index + "-" + light + "." + format;
                                                    }



                                                    if (disk == "D" || disk == "d")
                                                    {
                                                        anySaved = true;
                                                        if (!System.IO.Directory.Exists(save))
                                                        {
                                                            System.IO.Directory.CreateDirectory(save);
                                                        }
                                                        img.WriteImage(format, 0, save + fileName);
                                                        savedCount++;
                                                        smalls.SmallInfos[c].FileNames.Add(save + fileName);

                                                    }
                                                    else
                                                    {

                                                        // Up to five attempts, each opening a new
                                                        // SharedTool; the loop stops after the first attempt
                                                        // that finds the share root. From the third attempt
                                                        // on, each attempt is logged.
                                                        for (int t = 1; t <= 5; t++)
                                                        {
                                                            if (t >= 3)
                                                            {
                                                                AppLog.Info("从机进行第" + t + "次登陆");

                                                            }
                                                            using (SharedTool st = new SharedTool(CreateWaferPie.AccountName, CreateWaferPie.PassWord, CreateWaferPie.Address))
                                                            {
                                                                string spath = @"\\" + CreateWaferPie.Address + @"\" + disk;
                                                                System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(spath);
                                                                if (dir.Exists)
                                                                {
                                                                    anySaved = true;
                                                                    if (!System.IO.Directory.Exists(spath + save))
                                                                    {
                                                                        System.IO.Directory.CreateDirectory(spath + save);
                                                                    }
                                                                    img.WriteImage(format, 0, spath + save + fileName);
                                                                    savedCount++;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        smalls.SmallInfos[c].FileNames.Add(disk + ":" + save + fileName);
                                                    }




                                                }
                                            }
                                        }
                                    }
                                    // With save_ok off and no chip image found, nothing needed
                                    // saving. Otherwise the log reports either the count saved or
                                    // a share connection failure.
                                    if (!AppCfg.Cfg.save_ok && !anyChipImage)
                                    {
                                        AppLog.Info("无NG小图需要保存");
                                    }
                                    else
                                    {
                                        if (anySaved)
                                            AppLog.Info("ng小图保存完成，大图序号：" + bigIndex + "，共保存" + savedCount + "张小图");
                                        else
                                            AppLog.Info("ng小图保存失败，从机连接失败，请检查账号、密码、IP地址");
                                    }
                                }
                                catch (Exception e)
                                {
                                    AppLog.Error("保存小图出错：" + e.ToString());
                                }

                            }
                            // saveMode 2 puts originals in a folder per title and needs a valid
                            // title; saveMode 1 uses the fixed SenseImage folder; 0 saves no
                            // originals.
                            if (AppCfg.Cfg.saveMode == 2 && !titleIsFolderName)
                            {
                                AppLog.Error("title 格式有误，跳过保存：" + CmdResults[cmdIndex].result.WaferTitle);
                            }
                            else if (AppCfg.Cfg.saveMode > 0)
                            {
                                AppLog.Info("req.Imgs.Count:" + CmdResults[cmdIndex].result.Imgs.Count);
                                for (int i = 0; i < CmdResults[cmdIndex].result.Imgs.Count; i++)
                                {
                                    if (CmdResults[cmdIndex].result.Imgs[i] != null)
                                    {
                                        // A clone is queued because the frame's result is disposed
                                        // in the finally block below, while the save thread writes
                                        // later.
                                        HalconDotNet.HImage saveImg = CmdResults[cmdIndex].result.Imgs[i].Clone();
                                        string loaclLocation = AppCfg.Cfg.SaveDisk + @":/npy_path/Images/SenseImage/";
                                        if (AppCfg.Cfg.saveMode == 2)
                                        {
                                            loaclLocation = AppCfg.Cfg.SaveDisk + @":/npy_path/Images/" + CmdResults[cmdIndex].result.WaferTitle + @"/";
                                        }
                                        string fileName = CmdResults[cmdIndex].result.BigIndex + "-" + (i + 1) + ".jpg";
                                        // Channel i goes to save thread i modulo the number of
                                        // save threads, so with three save threads channels 0, 1
                                        // and 2 each get their own thread.
                                        BaseSvr.SaveThreads[i % BaseSvr.SaveThreads.Count].AddFile(loaclLocation, fileName, saveImg, "jpg");

                                        AppLog.Info("添加保存原图队列！");

                                    }
                                    else
                                    {
                                        AppLog.Info("待保存原图为空！");
                                    }
                                }
                            }
                            {
                                if (CurrProduct.GetPos((int)CmdResults[cmdIndex].result.Pos).IsReduceSave)
                                {
                                    HalconDotNet.HRegion resultReigion = new HalconDotNet.HRegion();
                                    resultReigion.GenEmptyRegion();
                                    foreach (var smallMap in CmdResults[cmdIndex].result.SmallsByRow.Values)
                                    {
                                        if (smallMap.ReduceRegion != null)
                                            resultReigion = resultReigion.Union2(smallMap.ReduceRegion);//每一行的融合区域合并到一张区域
                                    }
                                    // Row regions are merged into one, then split into connected
                                    // parts and joined again into a single region.
                                    resultReigion = resultReigion.Connection().Union1();//融合联通域成为一个区域

                                    for (int i = 0; i < CmdResults[cmdIndex].result.Imgs.Count; i++)
                                    {
                                        HalconDotNet.HRegion orgRegion = CmdResults[cmdIndex].result.Imgs[i].GetDomain();
                                        // Each channel takes its own difference, so resultReigion
                                        // keeps the merged region for every pass.
                                        HalconDotNet.HRegion saveRegion = orgRegion.Difference(resultReigion);
                                        HalconDotNet.HImage saveImg = CmdResults[cmdIndex].result.Imgs[i].ReduceDomain(saveRegion);
                                        string savepath = $@"D:/SoftDatas/ReduceImages/" + CmdResults[cmdIndex].result.WaferTitle + "/";
                                        orgRegion.Dispose();
                                    }

                                }

                            }
                        }
                        catch (Exception e2)
                        {
                            AppLog.Error("后处理出错：" + e2.ToString());
                        }
                        finally
                        {

                            // Runs even when post-processing threw, so a finished frame is always
                            // delivered. With a per-command handler, the result is handed over
                            // without being disposed.
                            if (CmdResults[cmdIndex].InspectDoneEvent != null)
                            {
                                CmdResults[cmdIndex].InspectDoneEvent(bigIndex, CmdResults[cmdIndex].result);
                                AppLog.Info("大图：" + CmdResults[cmdIndex].result.CmdIndex + "，界面显示结果传输完成,未释放");
                                CmdResults.Remove(cmdIndex);
                            }

                            else
                            {
                                lock (CreateWaferPie.locker1)
                                {

                                    #region 发送结果
                                    // Built from the result's own coordinates; unlike the strip
                                    // path, no global offset is added here.
                                    BigResult result = new BigResult();
                                    result = CmdResults[cmdIndex].result.GetBigResult();

                                    if (ImageProcDoneEvent != null)
                                    {
                                        ImageProcDoneEvent(CmdResults[cmdIndex].result.BigIndex, (int)CmdResults[cmdIndex].result.Pos,
                                            CmdResults[cmdIndex].result.KeyTitle, result);
                                    }
                                    AppLog.Info("大图：" + CmdResults[cmdIndex].result.CmdIndex + "，结果传输完成,已释放");
                                    //发送成功后 释放result 和cmd
                                    smalls.Dispose();
                                    // When chip saving ran, smalls by now holds the last row's map
                                    // from that loop rather than the map this call received.
                                    smalls = null;
                                    CmdResults[cmdIndex].result.Dispose();
                                    CmdResults[cmdIndex].result = null;
                                    CmdResults[cmdIndex] = null;
                                    CmdResults.Remove(cmdIndex);

                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppLog.Error(e.ToString());
            }
            finally
            {
            }
        }
    }
}

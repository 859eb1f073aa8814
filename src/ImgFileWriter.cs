/*
 * Queues HALCON images and writes them to disk on one background thread. StartSvr makes a fresh
 * queue and starts WriteProc, which marks the writer as running. AddFile and AddFiles then append
 * under a lock and signal an AutoResetEvent. WriteProc wakes, takes the whole queue at once
 * through GetFileList, saves each valid item with SaveImage outside the lock, and disposes the
 * batch. Paths on drive D are written locally; any other drive letter names a share on
 * CreateWaferPie.Address, mounted with its account for each write.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using HalconDotNet;

namespace Sense.Algorithm.Silicon
{
    public class ImgFileWriter
    {
        private Thread _WriteThread = null;
        private bool _IsRunning = false;
        private bool _StopFlag = false;
        private bool _NeedStop = false;
        private List<FileItem> FList = null;
        /// <summary>
        /// The field is static, so the same 2000-item cap applies to every instance. The batch
        /// being written does not count toward it, because GetFileList empties the queue first.
        /// </summary>
        private static int MAX_COUNT = 2000;
        private AutoResetEvent newImgEvent = null;
        private object _lock = new object();
        public ImgFileWriter()
        {
            _WriteThread = null;
            _IsRunning = false;
            _StopFlag = false;
            newImgEvent = new AutoResetEvent(false);
            Name = "";
        }
        public string Name { get; set; }
        public void StartSvr()
        {
            // Only WriteProc sets _IsRunning to true, once the thread runs, so this guard covers a
            // writer whose thread has already started.
            if (_IsRunning) return;
            //备用兼容线程启动再次异常情况
            if (_WriteThread != null)
            {
                if (_WriteThread.IsAlive)
                {
                    StopSvr();


                }
                _WriteThread = null;
            }
            _StopFlag = false;
            _NeedStop = false;
            // Clears any signal left by an earlier Set so the new thread begins by waiting.
            newImgEvent.Reset();
            FList = new List<FileItem>();
            _WriteThread = new Thread(WriteProc);
            // A background thread does not keep the process alive at exit.
            _WriteThread.IsBackground = true;
            _WriteThread.Start();
        }
        public void StopSvr()
        {
            // Setting the event wakes the waiting thread so it sees _StopFlag and exits; it is
            // waited for, so a StartSvr right after cannot reset the flag before it has seen it.
            // Items still queued are not written but disposed.
            _NeedStop = true;
            _StopFlag = true;
            newImgEvent.Set();
            if (_WriteThread != null) _WriteThread.Join();
            _WriteThread = null;
            _IsRunning = false;
        }

        private void DeleteDir()
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }

        private void WriteProc()
        {
            AppLog.Info("保存小图线程(" + Name + ")启动");
            // This is set here rather than in StartSvr, so AddFile and AddFiles refuse items until
            // the thread is actually running.
            _IsRunning = true;
            while (true)
            {
                // One wakeup can cover many adds, since GetFileList takes everything queued at
                // that moment.
                newImgEvent.WaitOne();
                if (_StopFlag) break;
                List<FileItem> list = GetFileList();
                if (list != null && list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Skipped items are not saved; they are disposed with the list below.
                        if (!(list[i] != null && list[i].FilePath.Length > 0 && list[i].FileName.Length > 0 && list[i].Img != null))
                        {
                            AppLog.Error("something is null!");
                            continue;
                        }
                        try
                        {
                            SaveImage(list[i]);
                            // SaveImage logs and absorbs its own errors, so IsSaved means only
                            // that the call returned.
                            list[i].IsSaved = true;
                            list[i].Dispose();
                            list[i].Img = null;
                        }
                        catch (Exception error)
                        {
                        }
                        // Stopping mid-batch leaves the remaining items to the disposal below. The
                        // event StopSvr set is still pending, so the next WaitOne returns at once
                        // and the loop ends.
                        if (_StopFlag) break;
                        // The pause follows each saved item but not skipped ones. A batch of 20
                        // valid items therefore takes at least a second on top of the write time.
                        Thread.Sleep(50);
                    }
                }

                if (_NeedStop && list.Count == 0) break;
                if (list != null)
                {
                    foreach (FileItem item in list) if (item != null) item.Dispose();
                    list.Clear();
                    list = null;
                }
            }
            // Disposes items queued between the last batch and the stop.
            foreach (FileItem item in GetFileList()) if (item != null) item.Dispose();
            _IsRunning = false;
        }

        private void SaveImage(FileItem item)
        {
            try
            {
                // FilePath is split at the colon: "D:/img/" gives disk "D" and path "/img/". A
                // path without a colon fails at index 1, and the catch below only logs it.
                string szDisk = item.FilePath.Split(':')[0];
                string szPath = item.FilePath.Split(':')[1];
                string szPathLocal = "";
                if (szDisk == "D" || szDisk == "d")
                {
                    if (!Directory.Exists(item.FilePath))
                    {
                        Directory.CreateDirectory(item.FilePath);
                    }
                    // FileName is appended directly, so FilePath must end with a separator.
                    szPathLocal = item.FilePath + item.FileName;
                    // Root is passed to WriteImage as the HALCON image format, with 0 as the fill
                    // value.
                    item.Img.WriteImage(item.Root, 0, szPathLocal);
                }
                else
                {
                    // The SharedTool is built from CreateWaferPie's account, password and address,
                    // and the using block disposes it after the write.
                    NewImgItem.SharedTool mount_disk = new NewImgItem.SharedTool(CreateWaferPie.AccountName,
                        CreateWaferPie.PassWord, CreateWaferPie.Address);
                    using (mount_disk)
                    {
                        // Any other letter is read as a share name on the configured host:
                        // "E:\pics\" becomes \\<Address>\E\pics\ followed by FileName.
                        string addr = "\\\\" + CreateWaferPie.Address + "\\" + szDisk;
                        DirectoryInfo root = new DirectoryInfo(addr);
                        // If the share root is not reachable, nothing is written; the catch below
                        // logs it.
                        if (root.Exists)
                        {

                            if (!Directory.Exists(addr + szPath))
                            {
                                Directory.CreateDirectory(addr + szPath);
                            }
                            szPathLocal = addr + szPath + item.FileName;
                            item.Img.WriteImage(item.Root, 0, szPathLocal);
                        }
                        else throw new DirectoryNotFoundException(addr);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString() + ",Root:" + item.Root + ",FilePath:" + item.FilePath + ",FileName:" + item.FileName);
            }
        }

        public long GetHardDiskSpace(string str_HardDiskName)
        {
            long freeSpaceMiB = 0;
            // Takes a bare letter: "D" becomes "D:". It is matched against the part of each drive
            // name before the first backslash, so the drive "D:\" matches.
            str_HardDiskName += ":";
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                string[] nameParts = drive.Name.Split('\\');
                if (nameParts[0] == str_HardDiskName)
                {
                    // Gives whole MiB, rounded down: 1,610,612,736 free bytes gives 1536. The
                    // result stays 0 when no drive matches.
                    freeSpaceMiB = drive.TotalFreeSpace / (1024 * 1024);
                }
            }
            // Off Windows no drive is named "D:"; there the drive is the relative folder "D:" that
            // the D:/... paths write into.
            if (freeSpaceMiB == 0 && Directory.Exists(str_HardDiskName))
                freeSpaceMiB = new DriveInfo(Path.GetFullPath(str_HardDiskName)).TotalFreeSpace / (1024 * 1024);
            return freeSpaceMiB;
        }

        public bool IsRunning { get { return _IsRunning; } }
        public void AddFile(string sPath, string sFile, HImage img, string root)
        {
            // Items refused here, whether not running, over the cap or with a null image, stay
            // with the caller. Once queued, the HImage belongs to the writer, which disposes it
            // after saving or when dropping it.
            if (FList == null || (!_IsRunning))
            {
                return;
            }
            if (FList.Count >= MAX_COUNT) return;
            if (img == null) return;
            try
            {
                lock (_lock)
                {
                    FList.Add(new FileItem(sPath, sFile, img, root));
                    newImgEvent.Set();
                }
            }
            catch (Exception ex)
            {
            }
        }
        public void AddFiles(List<FileItem> list)
        {
            if (FList == null || (!_IsRunning))
            {
                return;
            }
            // Only the current count is checked, so a batch is added whole: 1999 queued plus 50
            // gives 2049. Null items pass through and are skipped when written.
            if (FList.Count >= MAX_COUNT) return;
            lock (_lock)
            {
                FList.AddRange(list);
                newImgEvent.Set();
            }
        }

        private void ClearFiles()
        {
            FList.Clear();
        }

        private List<FileItem> GetFileList()
        {
            List<FileItem> list = new List<FileItem>();
            try
            {
                // Copies and clears under the lock, so the disk writes run outside it and adders
                // are not held up by them.
                lock (_lock)
                {
                    for (int i = 0; i < FList.Count; i++)
                    {
                        list.Add(FList[i]);
                    }
                    FList.Clear();
                }
            }
            catch (Exception ex)
            {
            }
            return list;
        }


        /// <summary>
        /// Dispose releases and clears Img, so calling it twice is harmless.
        /// </summary>
        public class FileItem : IDisposable
        {
            public string FilePath = null;
            public string FileName = null;
            public HImage Img = null;
            public bool IsSaved = false;
            public string Root = "jpg";
            public FileItem(string sPath, string sFile, HImage img, string root)
            {
                FilePath = sPath;
                FileName = sFile;
                Img = img;
                IsSaved = false;
                Root = root;
            }
            public void Dispose()
            {
                if (Img != null)
                {
                    Img.Dispose();
                    Img = null;
                }
            }
        }
    }
}

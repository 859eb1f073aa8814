/*
 * Checks offline loading of every product folder. It also checks BLL.InitBLL and BLL.Release, with
 * the threads, file writer and NG priority list they set up and tear down.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using HalconDotNet;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void OfflineSettingsLoadEveryProductFolder()
        {
            TestEnv.Setup(TestEnv.Product("first", TestEnv.Dark), TestEnv.Product("second", TestEnv.Dark, 800, 600));
            Assert.True(BLL.InitCfg());
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, false, true));
            Assert.Equal(2, AppCfg.Cfg.products.Count);
            ProductInfo p = AppCfg.Cfg.CurrProduct;
            Assert.Equal(1, p.id);
            Assert.Equal("first", p.name);
            PositionInfo pos = p.GetPos(1);
            Assert.Equal(640, pos.ShmWidth);
            Assert.Single(pos.MulRegions);
            Assert.Equal(60, pos.MulRegions[0].AbsBlobDefect1.thresholdup);
            Assert.Equal("脏污", p.GetDefectByID(1).DefectName);
            // The second product keeps its own 800 by 600 size, so each folder was read
            // separately.
            Assert.Equal(800, AppCfg.Cfg.GetProduct(2).GetPos(1).ShmWidth);

            File.Delete(Path.Combine(TestEnv.Dir, "appconfig.xml"));
            // Without appconfig.xml, ReadCfg returns false.
            Assert.False(AppCfg.Instance.ReadCfg(out msg, false, true));
        }

        [Fact]
        public void EngineStartsRanksDefectLevelsAndReleasesItsThreads()
        {
            // IDs 1, 2 and 3 get NG levels 3, 0 and 1. ID 0 has no level set and does not appear
            // in the priority list asserted below.
            string classes = "<DefectClass><ID>0</ID><DefectName>OK</DefectName></DefectClass>" +
                "<DefectClass><ID>1</ID><DefectName>A</DefectName><NGLevel>3</NGLevel></DefectClass>" +
                "<DefectClass><ID>2</ID><DefectName>B</DefectName><NGLevel>0</NGLevel></DefectClass>" +
                "<DefectClass><ID>3</ID><DefectName>C</DefectName><NGLevel>1</NGLevel></DefectClass>";
            TestEnv.Setup(TestEnv.Product("first", TestEnv.Dark, ngClasses: classes));
            try
            {
                Assert.True(BLL.InitBLL(out string msg, out List<int> ids, out List<int> priority, false, true), msg);
                Assert.True(BLL.IsInited);
                Assert.Equal(new[] { 3, 1, 2 }, priority);
                // InitBLL starts two processing threads.
                Assert.Equal(2, BLL.CWP.ProcTheads.Count);
                TestEnv.WaitFor(() => AppCfg.ImgWriter.IsRunning);
            }
            finally
            {
                // Release runs in finally, so a failed assert does not leave the engine's threads
                // and writer running for later tests.
                BLL.Release();
            }
            Assert.False(BLL.IsInited);
            Assert.Null(BLL.CWP.ProcTheads);
            // the file writer is stopped too: a file handed to it now is not written
            if (Directory.Exists("D:/released")) Directory.Delete("D:/released", true);
            var img = new HImage();
            img.GenImageConst("byte", 8, 8);
            // A file handed over after Release is left unwritten by the stopped writer; the
            // half-second pause gives it time to show otherwise.
            AppCfg.ImgWriter.AddFile("D:/released/", "a.bmp", img, "bmp");
            Thread.Sleep(500);
            Assert.False(File.Exists("D:/released/a.bmp"));
        }
    }
}

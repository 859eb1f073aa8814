using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    /// <summary>The jobs that go through Windows or vendor libraries (stubs/native) and python.exe.</summary>
    public class NativeTests
    {
        const string Dark = "<AbsBlobDefect1><enabled>true</enabled><defectID>1</defectID><thresholddown>0</thresholddown><thresholdup>60</thresholdup><area>20</area></AbsBlobDefect1>";
        const string Share = @"\\127.0.0.1\E";

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        }

        /// <summary>Runs act with the console captured; until(log) says when the awaited lines are in (10 s at most).</summary>
        static string Log(Action act, Func<string, bool> until)
        {
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                act();
                WaitFor(() => until(log.ToString()));
                return log.ToString();
            }
            finally { Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }); }
        }

        [Fact]
        public void IniFileHelperWritesAndReadsEveryKind()
        {
            TestEnv.Setup();
            File.Delete("native.ini");
            var ini = new IniFileHelper("native.ini");
            Assert.True(ini.WriteIniString("Camera", "Name", "相机一"));
            Assert.True(ini.WriteIniInt("Camera", "Gain", 12));
            Assert.True(ini.WriteIniString("Grid", "Origin", "(12,-3,7)"));
            Assert.True(ini.WriteIniString("Camera", "Enabled", "True#开关"));
            Assert.True(ini.WriteIniInt("Camera", "Gain", 15));
            Assert.Equal("[Camera]\nName=相机一\nGain=15\nEnabled=True#开关\n[Grid]\nOrigin=(12,-3,7)\n", File.ReadAllText("native.ini"));

            var sb = new StringBuilder(100);
            Assert.True(ini.GetIniString("camera", "NAME", "", sb, 100));
            Assert.Equal("相机一", sb.ToString());
            Assert.Equal(15, ini.GetIniInt("Camera", "Gain", -1));
            Assert.Equal(-1, ini.GetIniInt("Camera", "Missing", -1));
            Assert.True(ini.GetBool("Camera", "Enabled", false));
            Assert.True(ini.GetIntArray("Grid", "Origin", out int[] xy));
            Assert.Equal(new[] { 12, -3, 7 }, xy);
        }

        [Fact]
        public void IniValuesFollowTheHelpersRules()
        {
            TestEnv.Setup();
            File.WriteAllText("native.ini", "; written by hand\r\n[Lens]\r\n scale = 1.5#gain \r\nname=\"a b\"\r\nempty=\r\nlong=abcdefghijklmnopqrstuvwxyz\r\norigin=(0,4)\r\n");
            var ini = new IniFileHelper("native.ini");
            Assert.Equal(1.5, ini.GetDouble("Lens", "scale", 7));
            Assert.Equal(7, ini.GetDouble("Lens", "empty", 7));      // empty value: the passed default
            Assert.Equal(0, ini.GetDouble("Lens", "missing", 7));    // missing key: "(0,0)", which fails to parse
            Assert.False(ini.GetBool("Lens", "missing", true));
            var sb = new StringBuilder(100);
            Assert.True(ini.GetIniString("Lens", "name", "", sb, 100));
            Assert.Equal("a b", sb.ToString());
            Assert.True(ini.GetIniString("Lens", "long", "", sb, 25));
            Assert.Equal("abcdefghijklmnopqrstuvwx", sb.ToString());
            Assert.False(ini.GetIntArray("Lens", "origin", out int[] xy));  // a zero element fails but fills
            Assert.Equal(new[] { 0, 4 }, xy);
            Assert.False(new IniFileHelper("no/such/dir.ini").WriteIniString("Lens", "x", "1"));
        }

        [Fact]
        public void GetSysErrMsgGivesTheSystemText()
        {
            Assert.Equal("No such file or directory", BLL.GetSysErrMsg(2));
            Assert.Null(BLL.GetSysErrMsg(123456));
        }

        [Fact]
        public void RunPythonScriptRunsTheScriptThroughPythonExe()
        {
            TestEnv.Setup();
            var repo = new DirectoryInfo(TestEnv.Dir);
            while (!File.Exists(Path.Combine(repo.FullName, "stubs", "python.exe"))) repo = repo.Parent;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repo.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Directory.CreateDirectory("config");
            File.WriteAllText("echo.py", "import os, sys\nprint('args:', *sys.argv[1:], 'in', os.path.basename(os.getcwd()))\n");
            bool ran = false;
            string log = Log(() => ran = BLL.RunPythonScript("echo.py", "b", "a"), _ => true);
            Assert.True(ran);
            Assert.Contains("args: a b in config", log);
        }

        [Fact]
        public void ShareWritesLandInTheAddressFolder()
        {
            TestEnv.Setup(TestEnv.Product("share", Dark));
            File.WriteAllText("appconfig.xml", TestEnv.AppConfig.Replace("<SaveDisk>D</SaveDisk>", "<SaveDisk>E</SaveDisk><saveTxt>true</saveTxt>"));
            if (Directory.Exists(Share)) Directory.Delete(Share, true);
            Directory.CreateDirectory(Share);
            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(1, 1, "W03", new List<byte[]> { TestEnv.Frame(640, 480, 150, (100, 80, 30, 20)) });
                engine.Next();
                string txt = Share + "/npy_path/pos_set/W03/1-1.txt";
                WaitFor(() => File.Exists(txt));
                Assert.NotEmpty(File.ReadAllText(txt));

                var writer = new ImgFileWriter();
                writer.StartSvr();
                WaitFor(() => writer.IsRunning);
                var img = new HalconDotNet.HImage();
                img.GenImageConst("byte", 8, 8);
                writer.AddFile("E:/img/", "a.bmp", img, "bmp");
                WaitFor(() => File.Exists(Share + "/img/a.bmp"));
                writer.StopSvr();
                Assert.True(File.Exists(Share + "/img/a.bmp"));

                Directory.Delete(Share, true);
                string log = Log(() =>
                {
                    BLL.CWP.AddProcImages(2, 1, "W03", new List<byte[]> { TestEnv.Frame(640, 480, 150) });
                    engine.Next();
                }, l => l.Contains("txt因从机连接失败而写入失败"));
                Assert.Contains("txt因从机连接失败而写入失败", log);
                Assert.False(Directory.Exists(Share));
            }
        }

        [Fact]
        public void FramesGoThroughTheAIModelWhenItsFileExists()
        {
            string product = TestEnv.Product("ai", Dark).Replace("</ProductInfo>", "<ai_model_path>1/best.onnx</ai_model_path></ProductInfo>");
            TestEnv.Setup(product);
            File.WriteAllText("1/best.onnx", "model");
            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(1, 1, "W04", new List<byte[]> { TestEnv.Frame(640, 480, 150) });
                AIResult ai = engine.Next().result.AIDefectLst;
                Assert.Equal(0, ai.count);
                Assert.Equal(5000, ai.candidates.candidates.Length);
            }

            TestEnv.Setup(product);
            using (var engine = new Engine())
            {
                string log = Log(() =>
                {
                    BLL.CWP.AddProcImages(1, 1, "W04", new List<byte[]> { TestEnv.Frame(640, 480, 150) });
                    Assert.Null(engine.Next().result.AIDefectLst.candidates.candidates);
                }, _ => true);
                Assert.Contains("ai 初始化异常，跳过检测!", log);
            }
        }
    }
}

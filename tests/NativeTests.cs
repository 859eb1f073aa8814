/*
 * Covers the helpers that call into system or vendor libraries and python.exe. These are INI
 * reading and writing, system error text, running a Python script, writes to save disk E that land
 * on a network share, and the AI model path. The Python test puts the stubs folder found above
 * TestEnv.Dir first on PATH, and the share test rewrites appconfig.xml so the engine saves to E.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    /// <summary>The jobs that go through Windows or vendor libraries (stubs/native) and python.exe.</summary>
    public class NativeTests
    {
        /// <summary>
        /// Save disk E is expected to map onto this share path, which is where the share test looks
        /// for the written files.
        /// </summary>
        const string Share = @"\\127.0.0.1\E";

        [Fact]
        public void IniFileHelperReadsBackWhatItWritesAndFallsBackByItsRules()
        {
            TestEnv.Setup();
            // Deleted first, so every read below sees only the values written in this test.
            File.Delete("native.ini");
            var ini = new IniFileHelper("native.ini");
            Assert.True(ini.WriteIniString("Camera", "Name", "相机一"));
            Assert.True(ini.WriteIniInt("Camera", "Gain", 15));
            // Text after # is dropped when the value is parsed, so this reads as true and Scale
            // below reads as 1.5.
            Assert.True(ini.WriteIniString("Camera", "Enabled", "True#开关"));
            Assert.True(ini.WriteIniString("Camera", "Scale", "1.5#gain"));
            Assert.True(ini.WriteIniString("Camera", "Origin", "(12,-3,7)"));
            Assert.True(ini.WriteIniString("Camera", "Empty", ""));
            Assert.True(ini.WriteIniString("Camera", "Corner", "(0,4)"));
            Assert.True(ini.WriteIniString("Camera", "Bare", "5"));

            var sb = new StringBuilder(100);
            // GetIniString fills the buffer, up to 100 characters, with the stored value.
            Assert.True(ini.GetIniString("Camera", "Name", "", sb, 100));
            Assert.Equal("相机一", sb.ToString());
            Assert.Equal(15, ini.GetIniInt("Camera", "Gain", -1));
            Assert.True(ini.GetBool("Camera", "Enabled", false));
            Assert.Equal(1.5, ini.GetDouble("Camera", "Scale", 7));
            Assert.True(ini.GetIntArray("Camera", "Origin", out int[] xyz));
            Assert.Equal(new[] { 12, -3, 7 }, xyz);

            Assert.Equal(7, ini.GetDouble("Camera", "Empty", 7));     // empty value: the passed default
            Assert.Equal(7, ini.GetDouble("Camera", "Missing", 7));   // missing key: the passed default too
            Assert.True(ini.GetBool("Camera", "Missing", true));
            Assert.False(ini.GetIntArray("Camera", "Missing", out _));
            Assert.False(ini.GetIntArray("Camera", "Bare", out _));   // no brackets
            Assert.False(ini.GetIntArray("Camera", "Corner", out _)); // a zero element fails
            // Writing into a folder that does not exist returns false instead of throwing.
            Assert.False(new IniFileHelper("no/such/dir.ini").WriteIniString("Camera", "x", "1"));
        }

        [Fact]
        public void GetSysErrMsgGivesTheSystemText()
        {
            Assert.Equal("No such file or directory", BLL.GetSysErrMsg(2));
            // An unknown error code gives null.
            Assert.Null(BLL.GetSysErrMsg(123456));
        }

        [Fact]
        public void RunPythonScriptRunsTheScriptThroughPythonExe()
        {
            TestEnv.Setup();
            // Walks up from the test folder until one holds stubs/python.exe. That stubs folder is
            // then prepended to PATH with a colon separator.
            var repo = new DirectoryInfo(TestEnv.Dir);
            while (!File.Exists(Path.Combine(repo.FullName, "stubs", "python.exe"))) repo = repo.Parent;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repo.FullName, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // The script prints the name of its working folder, and the assert below expects
            // config, so this folder must exist.
            Directory.CreateDirectory("config");
            File.WriteAllText("echo.py", "import os, sys\nprint('args:', *sys.argv[1:], 'in', os.path.basename(os.getcwd()))\n");
            bool ran = false;
            // The arguments are given as b, a and reach the script as a then b.
            string log = TestEnv.Log(() => ran = BLL.RunPythonScript("echo.py", "b", "a"), _ => true);
            Assert.True(ran);
            Assert.Contains("args: a b in config", log);

            File.WriteAllText("noisy.py", "import sys\nsys.stderr.write('x' * 200000)\n"); // more than a pipe holds
            // Runs on a background thread so a hung call cannot keep the test process alive; the
            // join fails after 10 s.
            var noisy = new System.Threading.Thread(() => BLL.RunPythonScript("noisy.py")) { IsBackground = true };
            noisy.Start();
            Assert.True(noisy.Join(10000), "python did not end");
        }

        [Fact]
        public void ShareWritesLandInTheAddressFolder()
        {
            TestEnv.Setup(TestEnv.Product("share", TestEnv.Dark));
            // Rewrites the app config to save on disk E, with saveTxt turned on.
            File.WriteAllText("appconfig.xml", TestEnv.AppConfig.Replace("<SaveDisk>D</SaveDisk>", "<SaveDisk>E</SaveDisk><saveTxt>true</saveTxt>"));
            if (Directory.Exists(Share)) Directory.Delete(Share, true);
            Directory.CreateDirectory(Share);
            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(1, 1, "W03", new List<byte[]> { TestEnv.Frame(640, 480, 150, (100, 80, 30, 20)) });
                engine.Next();
                string txt = Share + "/npy_path/pos_set/W03/1-1.txt";
                TestEnv.WaitFor(() => File.Exists(txt));
                Assert.NotEmpty(File.ReadAllText(txt));

                // A separate writer, started and stopped here, also maps E:/img/ onto the share's
                // img folder.
                var writer = new ImgFileWriter();
                writer.StartSvr();
                TestEnv.WaitFor(() => writer.IsRunning);
                var img = new HalconDotNet.HImage();
                img.GenImageConst("byte", 8, 8);
                writer.AddFile("E:/img/", "a.bmp", img, "bmp");
                TestEnv.WaitFor(() => File.Exists(Share + "/img/a.bmp"));
                writer.StopSvr();
                Assert.True(File.Exists(Share + "/img/a.bmp"));

                // With the share gone, the text write fails, the failure is logged, and the share
                // folder is not recreated.
                Directory.Delete(Share, true);
                string log = TestEnv.Log(() =>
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
            string product = TestEnv.Product("ai", TestEnv.Dark).Replace("</ProductInfo>", "<ai_model_path>1/best.onnx</ai_model_path></ProductInfo>");
            TestEnv.Setup(product);
            File.WriteAllText("1/best.onnx", "model");
            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(1, 1, "W04", new List<byte[]> { TestEnv.Frame(640, 480, 150) });
                // With the model file in place, the frame's AI result holds 5000 candidates.
                Assert.Equal(5000, engine.Next().result.AIDefectLst.candidates.candidates.Length);
            }

            // a model path with multi-byte characters loads too
            File.WriteAllText("1/模型.onnx", "model");
            var ai = new AIDetectHelper();
            Assert.True(ai.Init("1/模型.onnx", 0.3f, 0.5f, 640, 480));
            ai.Dispose();

            // Setup runs again and no model file is written this time. The engine logs the init
            // failure and leaves candidates null.
            TestEnv.Setup(product);
            using (var engine = new Engine())
            {
                string log = TestEnv.Log(() =>
                {
                    BLL.CWP.AddProcImages(1, 1, "W04", new List<byte[]> { TestEnv.Frame(640, 480, 150) });
                    Assert.Null(engine.Next().result.AIDefectLst.candidates.candidates);
                }, _ => true);
                Assert.Contains("ai 初始化异常，跳过检测!", log);
            }
        }
    }
}

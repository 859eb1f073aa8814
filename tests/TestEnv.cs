using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using HalconDotNet;
using Sense.Algorithm.Silicon;
using Xunit;

// The module is a process-wide singleton: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sense.Algorithm.Silicon.Tests
{
    /// <summary>Writes the settings the module reads from its folder, as the host's folder holds them.</summary>
    public static class TestEnv
    {
        public static readonly string Dir = AppContext.BaseDirectory;

        public const string AppConfig = @"<?xml version=""1.0"" encoding=""utf-8""?>
<AppCfgInfo>
  <currrentProductID>1</currrentProductID>
  <setProductID>1</setProductID>
  <procThreadCount>2</procThreadCount>
  <debuggerThreadCount>2</debuggerThreadCount>
  <SaveDisk>D</SaveDisk>
</AppCfgInfo>";

        public const string Socket = @"<?xml version=""1.0"" encoding=""utf-8""?>
<LanInfo><AccountName>Admin</AccountName><PassWord>secret</PassWord><Address>127.0.0.1</Address></LanInfo>";

        /// <summary>A dark-blob check for product.xml: gray 0..60 of area 20 or more is class 1.</summary>
        public const string Dark = "<AbsBlobDefect1><enabled>true</enabled><defectID>1</defectID><thresholddown>0</thresholddown><thresholdup>60</thresholdup><area>20</area></AbsBlobDefect1>";

        /// <summary>A product.xml with one gray position; checks is the inner XML of its ChannelDefectInfo.</summary>
        public static string Product(string name, string checks, int width = 640, int height = 480, int channels = 1, string ngClasses = null) =>
$@"<?xml version=""1.0"" encoding=""utf-8""?>
<ProductInfo>
  <name>{name}</name>
  <Positions>
    <PositionInfo>
      <id>1</id>
      <ChannelCount>1</ChannelCount>
      <ImageChannelCount>{channels}</ImageChannelCount>
      <ShmWidth>{width}</ShmWidth>
      <ShmHeight>{height}</ShmHeight>
      <LightModelEnables><boolean>true</boolean></LightModelEnables>
      <MulRegions><ChannelDefectInfo><CheckThreDown>1</CheckThreDown><CheckThreUp>255</CheckThreUp>{checks}</ChannelDefectInfo></MulRegions>
    </PositionInfo>
  </Positions>
  <NGClasses>{ngClasses ?? "<DefectClass><ID>0</ID><DefectName>OK</DefectName></DefectClass><DefectClass><ID>1</ID><DefectName>脏污</DefectName><NGLevel>1</NGLevel></DefectClass>"}</NGClasses>
</ProductInfo>";

        /// <summary>Clears the folder's settings and product folders, then writes appconfig.xml, config_socket.xml and each product.</summary>
        public static void Setup(params string[] products)
        {
            Directory.SetCurrentDirectory(Dir);
            foreach (var d in Directory.GetDirectories(Dir).Where(d => int.TryParse(Path.GetFileName(d), out _)))
                Directory.Delete(d, true);
            foreach (var f in Directory.GetFiles(Dir, "*product.xml")) File.Delete(f);
            File.WriteAllText(Path.Combine(Dir, "appconfig.xml"), AppConfig);
            File.WriteAllText(Path.Combine(Dir, "config_socket.xml"), Socket);
            for (int i = 0; i < products.Length; i++)
            {
                Directory.CreateDirectory(Path.Combine(Dir, (i + 1).ToString()));
                File.WriteAllText(Path.Combine(Dir, (i + 1).ToString(), "product.xml"), products[i]);
            }
        }

        /// <summary>A gray frame of the given brightness with dark (or light) squares drawn in.</summary>
        public static byte[] Frame(int width, int height, byte gray, params (int row, int col, int size, byte value)[] squares)
        {
            var f = Enumerable.Repeat(gray, width * height).ToArray();
            foreach (var s in squares)
                for (int r = s.row; r < s.row + s.size; r++)
                    for (int c = s.col; c < s.col + s.size; c++) f[r * width + c] = s.value;
            return f;
        }

        /// <summary>A one-channel byte image of the frame's pixels.</summary>
        public static HImage Image(byte[] frame, int width = 640, int height = 480)
        {
            GCHandle pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
            var image = new HImage();
            image.GenImage1("byte", width, height, pin.AddrOfPinnedObject());
            pin.Free();
            return image;
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done(), "not done within 10 s");
        }

        /// <summary>Runs act with the console captured; until(log) says when the awaited lines are in (10 s at most).</summary>
        public static string Log(Action act, Func<string, bool> until)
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
    }

    /// <summary>The engine started as the host starts it, with the reported results collected; Dispose releases it.</summary>
    public sealed class Engine : IDisposable
    {
        public readonly BlockingCollection<(int big, int pos, string title, BigResult result)> Events = new BlockingCollection<(int, int, string, BigResult)>();

        public Engine(bool offline = true)
        {
            Assert.True(BLL.InitBLL(out string msg, out _, out _, false, offline), msg);
            BLL.CWP.ImageProcDoneEvent += OnDone;
        }

        void OnDone(int big, int pos, string title, BigResult result) => Events.Add((big, pos, title, result));

        public (int big, int pos, string title, BigResult result) Next()
        {
            Assert.True(Events.TryTake(out var e, 30000), "no result within 30 s");
            return e;
        }

        public void Dispose()
        {
            BLL.CWP.ImageProcDoneEvent -= OnDone;
            BLL.Release();
        }
    }
}

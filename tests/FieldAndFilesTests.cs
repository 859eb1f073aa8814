/*
 * Exercises flat-field calibration and correction, the material check, host-built commands passed
 * in two parts, and the files the engine and the shared image writer leave on disk. Calibration
 * writes 1/Pos1/field_1.tiff through one Engine. A second Engine then corrects frames with that
 * file; the test rewrites it as three channels and calls Init again before the colour correction.
 * Bytes turns an image into a byte array, and RowMeanSpread measures how far row brightness
 * varies, which is how flatness is judged.
 */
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

namespace Sense.Algorithm.Silicon.Tests
{
    public class FieldAndFilesTests
    {
        /// <summary>
        /// Copies the first channel of a byte image into a new array of width times height bytes,
        /// through the pointer HALCON returns.
        /// </summary>
        static byte[] Bytes(HImage image)
        {
            IntPtr p = image.GetImagePointer1(out _, out int w, out int h);
            var b = new byte[w * h];
            Marshal.Copy(p, b, 0, b.Length);
            return b;
        }

        /// <summary>
        /// Averages each row of a frame that is width pixels wide and returns the largest row mean
        /// minus the smallest. The sloped test frame gives 100, a flat one near 0.
        /// </summary>
        static double RowMeanSpread(byte[] f, int width = 640)
        {
            var means = Enumerable.Range(0, f.Length / width).Select(r => f.Skip(r * width).Take(width).Average(v => (double)v)).ToList();
            return means.Max() - means.Min();
        }

        [Fact]
        public void CalibratedFieldIsLoadedOnInitAndFlattensTheFrame()
        {
            TestEnv.Setup(TestEnv.Product("field", ""));
            Directory.CreateDirectory("1/Pos1");
            // brightness falls from 200 at the top to 100 at the bottom
            byte[] slope = Enumerable.Range(0, 640 * 480).Select(i => (byte)(200 - i / 640 * 100 / 479)).ToArray();
            byte[] bgr = slope.SelectMany(v => new[] { v, v, v }).ToArray();
            using (var engine = new Engine())
            {
                // Calibrating from the colour frame writes field_1.tiff. It is read back at once
                // because the gray calibration below overwrites the same file.
                Assert.True(BLL.CWP.CalField(bgr, 1, 3, 640, 480, 640, 480));
                var fromColour = new HImage();
                fromColour.ReadImage("1/Pos1/field_1.tiff");
                Assert.True(BLL.CWP.CalField(slope, 1, 1, 640, 480, 640, 480));
                Assert.False(BLL.CWP.CalField(slope, 2, 1, 640, 480, 640, 480)); // the product has no position 2
                var field = new HImage();
                field.ReadImage("1/Pos1/field_1.tiff");
                // With equal channels, the colour calibration produces the same field bytes as the
                // gray one.
                Assert.Equal(Bytes(field), Bytes(fromColour));
                Assert.True(BLL.CWP.CalField(TestEnv.Image(slope), 640, 480, out HImage _, out HImage dst, 109, 0));
                // The corrected image from the in-memory overload has row means within 3 of each
                // other, against 100 before correction.
                Assert.True(RowMeanSpread(Bytes(dst)) < 3);
            }
            using (var engine = new Engine())
            {
                Assert.True(BLL.CWP.ApplyField(slope, 1, 0, 1, 640, 480, out byte[] flat));
                Assert.Equal(100, RowMeanSpread(slope), 0);
                Assert.True(RowMeanSpread(flat) < 3);
                Assert.True(BLL.CWP.ApplyField(TestEnv.Image(slope), out HImage applied, 1, 0));
                Assert.Equal(flat, Bytes(applied));

                // a colour field corrects a packed BGR frame and gives it back packed the same way
                var field = new HImage();
                field.ReadImage("1/Pos1/field_1.tiff");
                GCHandle pin = GCHandle.Alloc(Bytes(field), GCHandleType.Pinned);
                // The one gray field plane is passed for all three channels. GenImage3 copies the
                // pixels, so the pin is released right after.
                field.GenImage3("byte", 640, 480, pin.AddrOfPinnedObject(), pin.AddrOfPinnedObject(), pin.AddrOfPinnedObject());
                pin.Free();
                field.WriteImage("tiff", 0, "1/Pos1/field_1.tiff");
                // Init runs after the file is rewritten, so the three-channel field is the one
                // loaded for the packed colour correction that follows.
                Assert.True(BLL.CWP.Init(AppCfg.Cfg.CurrProduct));
                Assert.True(BLL.CWP.ApplyField(bgr, 1, 0, 3, 640, 480, out byte[] flatBgr));
                Assert.Equal(flat.SelectMany(v => new[] { v, v, v }), flatBgr);
            }
        }

        [Fact]
        public void MaterialCheckNeedsEnoughPixelsInTheGrayBand()
        {
            TestEnv.Setup(TestEnv.Product("material", ""));
            using var engine = new Engine();
            // a 250x250 wafer at 160 on a dark background is 20 % of the frame, above the 5 % rate
            byte[] wafer = TestEnv.Frame(640, 480, 20, (100, 100, 250, 160));
            byte[] dark = TestEnv.Frame(640, 480, 20);
            Assert.True(BLL.CWP.CheckMaterial(wafer, 1, 1, 640, 480));
            // The all-dark frame has no pixel in the gray band, so the check fails. The HImage
            // overloads below must agree with the byte ones.
            Assert.False(BLL.CWP.CheckMaterial(dark, 1, 1, 640, 480));
            Assert.True(BLL.CWP.CheckMaterial(TestEnv.Image(wafer), 1, 1, 640, 480));
            Assert.False(BLL.CWP.CheckMaterial(TestEnv.Image(dark), 1, 1, 640, 480));
        }

        [Fact]
        public void HostBuiltCommandInTwoCallsComesBackOnceThroughItsOwnEvent()
        {
            string channel = $"<ChannelDefectInfo><CheckThreDown>1</CheckThreDown><CheckThreUp>255</CheckThreUp>{TestEnv.Dark}</ChannelDefectInfo>";
            // Turns the one-channel product into two channels: it changes the count and adds a
            // second light-model flag and a second check group built from channel.
            TestEnv.Setup(TestEnv.Product("two", TestEnv.Dark).Replace("<ChannelCount>1<", "<ChannelCount>2<")
                .Replace("<boolean>true</boolean>", "<boolean>true</boolean><boolean>true</boolean>").Replace("</MulRegions>", channel + "</MulRegions>"));
            using var engine = new Engine();
            var done = new BlockingCollection<(int big, ResultInfo result)>();
            // Each part carries the same BigIndex 7 and CmdIndex "H01|1|7", with one image set and
            // the other null. Each reports through its own InspectDoneEvent into done.
            ICmd Cmd(HImage first, HImage second)
            {
                var r = new ResultInfo { BigIndex = 7, Pos = InspectPos.Pos1, KeyTitle = "H01_a", WaferTitle = "H01", CmdIndex = "H01|1|7" };
                r.Imgs.Add(first);
                r.Imgs.Add(second);
                return new ICmd(r) { title = "H01", CmdIndex = "H01|1|7", InspectDoneEvent = (big, result) => done.Add((big, result)) };
            }
            BLL.CWP.AddShmImg(Cmd(TestEnv.Image(TestEnv.Frame(640, 480, 150, (100, 80, 30, 20))), null));
            BLL.CWP.AddShmImg(Cmd(null, TestEnv.Image(TestEnv.Frame(640, 480, 150, (300, 340, 20, 20)))));

            Assert.True(done.TryTake(out var got, 30000), "no result within 30 s");
            Assert.Equal(7, got.big);
            var boxes = got.result.DefectResults.OrderBy(d => d.ImgChannel).Select(d => (d.ImgChannel, d.Row1, d.Column1, d.Row2, d.Column2));
            // Channel 0's box comes from the first part's 30-pixel square at (100, 80), and
            // channel 1's from the second part's 20-pixel square at (300, 340). So both halves
            // were joined into one result.
            Assert.Equal(new[] { (0, 100, 80, 129, 109), (1, 300, 340, 319, 359) }, boxes);
            // No second callback arrives within a second, and the engine's own event queue stays
            // empty.
            Assert.False(done.TryTake(out _, 1000));
            Assert.Empty(engine.Events);
            got.result.Dispose();

            // without its own event the result comes through ImageProcDoneEvent, and the command's images are released
            HImage image = TestEnv.Image(TestEnv.Frame(640, 480, 150));
            ICmd cmd = Cmd(image, TestEnv.Image(TestEnv.Frame(640, 480, 150)));
            cmd.InspectDoneEvent = null;
            BLL.CWP.AddShmImg(cmd);
            // With the command's event cleared, engine.Next() receives the result, carrying big
            // index 7.
            Assert.Equal(7, engine.Next().big);
            // Polls until the first image passed in is no longer initialized, that is, released
            // after inspection.
            TestEnv.WaitFor(() => !image.IsInitialized());
        }

        [Fact]
        public void CoordinateTextReceivedFramesAndQueuedImagesAreWrittenUnderTheDiskFolders()
        {
            TestEnv.Setup(TestEnv.Product("files", "<ParicleDefect><enabled>true</enabled><defectID>5</defectID><minRange>0</minRange></ParicleDefect>"));
            byte[] frame = TestEnv.Frame(640, 480, 150, (100, 80, 4, 100));
            try
            {
                using var engine = new Engine();
                AppCfg.Cfg.saveTxt = true;
                AppCfg.Cfg.SaveNoChip = true;
                // The title F01_a puts the received frame under F01_a, while the coordinate text
                // goes under F01, as the paths asserted below show.
                BLL.CWP.AddProcImages(3, 1, "F01_a", new List<byte[]> { frame });
                ParticleResult p = Assert.Single(engine.Next().result.ParticleLst);
                // J9: "D" + ":" + "/npy_path/..."; the file is rewritten per strip until it holds every particle
                string txt = "D:/npy_path/pos_set/F01/1-3.txt";
                // Waits for two lines. Only the second is checked, and it must start with the
                // particle's X, Y, Width, Height and Area.
                TestEnv.WaitFor(() => File.Exists(txt) && File.ReadAllLines(txt).Length == 2);
                Assert.StartsWith($"{p.X},{p.Y},{p.Width},{p.Height},{p.Area},", File.ReadAllLines(txt)[1]);
                // J10: the received frame as BMP
                var kept = new HImage();
                kept.ReadImage("D:/SoftData/AOIReceiveImages/F01_a/3-1-3.bmp");
                Assert.Equal(frame, Bytes(kept));

                // a title that is not a folder name writes neither file
                BLL.CWP.AddProcImages(4, 1, "..", new List<byte[]> { frame });
                engine.Next();
                Thread.Sleep(1500);
                Assert.False(File.Exists("D:/npy_path/pos_set/../1-4.txt"));
                Assert.False(File.Exists("D:/SoftData/AOIReceiveImages/../4-1-4.bmp"));

                // J14: the writer started by InitBLL saves queued images, jpg and bmp
                byte[] gradient = Enumerable.Range(0, 640 * 480).Select(i => (byte)(i % 640 / 4 + i / 640 / 8)).ToArray();
                BaseSvr.IFW.AddFile("D:/npy_path/Images/F01/", "3-1.jpg", TestEnv.Image(gradient), "jpg");
                BaseSvr.IFW.AddFiles(new List<ImgFileWriter.FileItem> { new ImgFileWriter.FileItem("D:/npy_path/Images/F01/", "3-2.bmp", TestEnv.Image(frame), "bmp") });
                var jpg = new HImage();
                var bmp = new HImage();
                // ReadImage throws HOperatorException while a file is not there yet, so the poll
                // retries until both files read.
                TestEnv.WaitFor(() => { try { jpg.ReadImage("D:/npy_path/Images/F01/3-1.jpg"); bmp.ReadImage("D:/npy_path/Images/F01/3-2.bmp"); return true; } catch (HOperatorException) { return false; } });
                Assert.Equal(frame, Bytes(bmp));
                // JPEG is lossy, so only the mean absolute difference from the gradient is
                // bounded.
                Assert.True(Bytes(jpg).Zip(gradient, (a, b) => Math.Abs(a - b)).Average() < 2);
                Assert.True(BaseSvr.IFW.GetHardDiskSpace("D") > 0);
                Assert.Equal(0, BaseSvr.IFW.GetHardDiskSpace("Q"));

                // a txt that cannot be written (a folder holds its name) is retried until the engine stops, then dropped
                Directory.CreateDirectory("D:/npy_path/pos_set/F02/1-5.txt");
                BLL.CWP.AddProcImages(5, 1, "F02", new List<byte[]> { frame });
                engine.Next();
                Thread.Sleep(500);
                // The engine is disposed while the write is still being retried. Removing the
                // blocking folder afterwards and waiting shows that no retry follows.
                engine.Dispose();
                Directory.Delete("D:/npy_path/pos_set/F02/1-5.txt");
                Thread.Sleep(500);
                Assert.False(File.Exists("D:/npy_path/pos_set/F02/1-5.txt"));
            }
            finally
            {
                // Removes the folders the disk paths above created, under both names, so later
                // tests start without these files.
                foreach (var d in new[] { "D", "D:" })
                    if (Directory.Exists(d)) Directory.Delete(d, true);
            }
        }
    }
}

/*
 * Checks two inspection paths through Engine: colour frames against blob checks set up in
 * different image spaces, and the particle check with its exclusion mask. Each test writes product
 * settings with TestEnv.Setup, feeds frames through BLL.CWP.AddProcImages and reads the result
 * from engine.Next(). The second test runs two engines in turn, so the particle.tif written
 * between them is present for the second run only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HalconDotNet;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    public class ColourParticleTests
    {
        /// <summary>
        /// Wraps the extra settings in the AbsBlobDefect element numbered n, with the check
        /// enabled, defect ID id and area 20.
        /// </summary>
        static string Abs(int n, int id, string settings) =>
            $"<AbsBlobDefect{n}><enabled>true</enabled><defectID>{id}</defectID><area>20</area>{settings}</AbsBlobDefect{n}>";

        [Fact]
        public void ColourFrameFindsARedBlobInTheRedSpaceAndByRgbRangeButNotInGray()
        {
            // The blob is B=G=30, R=220 on a 120 background. The red check (200..255) and the RGB
            // check (R 200..255, G and B 0..60) both accept the blob and reject the background.
            // The gray check at 0..60 is expected to find nothing.
            string checks = Abs(1, 1, "<imgSpace>红</imgSpace><thresholddown>200</thresholddown><thresholdup>255</thresholdup>") +
                Abs(2, 2, "<thresholdType>颜色RGB</thresholdType><colorPlus><ColorPlus><threDownR>200</threDownR><threUpR>255</threUpR>" +
                    "<threDownG>0</threDownG><threUpG>60</threUpG><threDownB>0</threDownB><threUpB>60</threUpB></ColorPlus></colorPlus>") +
                Abs(3, 3, "<imgSpace>灰度</imgSpace><thresholddown>0</thresholddown><thresholdup>60</thresholdup>");
            TestEnv.Setup(TestEnv.Product("colour", checks, channels: 3));
            // interleaved B, G, R: a gray wafer with a red 20x20 blob
            byte[] frame = new byte[640 * 480 * 3];
            for (int p = 0; p < 640 * 480; p++)
            {
                int r = p / 640, c = p % 640;
                bool red = r >= 200 && r < 220 && c >= 150 && c < 170;
                // Offset 3p is blue and 3p+1 green, and both are set together; 3p+2 is red.
                frame[3 * p] = frame[3 * p + 1] = (byte)(red ? 30 : 120);
                frame[3 * p + 2] = (byte)(red ? 220 : 120);
            }
            using var engine = new Engine();
            BLL.CWP.AddProcImages(1, 1, "C01", new List<byte[]> { frame });
            List<DefectResult> found = engine.Next().result.DefectLst;
            Assert.Equal(new[] { 1, 2 }, found.Select(d => d.DefectId).OrderBy(i => i));
            // Corners are inclusive: the 20-pixel blob at rows 200..219 and columns 150..169 ends
            // at 219 and 169.
            Assert.All(found, d => Assert.Equal((200, 150, 219, 169), (d.Row1, d.Column1, d.Row2, d.Column2)));
        }

        [Fact]
        public void ParticlesAreReportedInImageCoordinatesAndTheParticleRegionIsCutOutOfBlobChecks()
        {
            string checks = "<AbsBlobDefect1><enabled>true</enabled><defectID>1</defectID><thresholddown>0</thresholddown><thresholdup>110</thresholdup><area>100</area></AbsBlobDefect1>" +
                "<ParicleDefect><enabled>true</enabled><defectID>5</defectID><minRange>0</minRange></ParicleDefect>";
            TestEnv.Setup(TestEnv.Product("particles", checks));
            // three small dark particles in one strip, and a larger dark blob
            byte[] frame = TestEnv.Frame(640, 480, 150, (100, 80, 4, 100), (200, 80, 6, 100), (300, 80, 8, 100), (380, 468, 15, 100));

            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(1, 1, "P01", new List<byte[]> { frame });
                BigResult result = engine.Next().result;
                var particles = result.ParticleLst.OrderBy(p => p.Area).ToList();
                Assert.Equal(new[] { 16, 36, 64 }, particles.Select(p => p.Area));
                // X and Y are the truncated centre column and row: the 4-pixel square at columns
                // 80..83 centres at 81.5, giving X 81.
                Assert.Equal(new[] { (81, 101, 4), (82, 202, 6), (83, 303, 8) }, particles.Select(p => (p.X, p.Y, p.Width)));
                Assert.All(particles, p => Assert.Equal(100, p.MeanGray));
                Assert.Single(result.DefectLst);
            }

            // particle.tif (white = region) covering the larger blob keeps it out of the blob check
            Directory.CreateDirectory("1/Pos1");
            // The white 25-pixel square at rows 375..399 and columns 463..487 contains the
            // 15-pixel blob at rows 380..394 and columns 468..482.
            byte[] mask = TestEnv.Frame(640, 480, 0, (375, 463, 25, 255));
            TestEnv.Image(mask).WriteImage("tiff", 0, "1/Pos1/particle.tif");
            using (var engine = new Engine())
            {
                BLL.CWP.AddProcImages(2, 1, "P01", new List<byte[]> { frame });
                BigResult result = engine.Next().result;
                Assert.Equal(3, result.ParticleLst.Count);
                Assert.Empty(result.DefectLst);
            }
        }
    }
}

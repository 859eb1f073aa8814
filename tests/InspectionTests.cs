/*
 * Runs gray frames end to end through Engine. It covers dark and light blob checks with image and
 * global boxes, a frame of a position added after Init, and a product change between frames.
 */
using System.Collections.Generic;
using System.Linq;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    public class InspectionTests
    {
        /// <summary>
        /// Builds an absolute dark check on gray 0..up with area 20. The Blobs frame's dark square
        /// is gray 20, so Dark(60) reports it and Dark(10) does not.
        /// </summary>
        static string Dark(int up) => $"<AbsBlobDefect1><enabled>true</enabled><defectID>1</defectID><thresholddown>0</thresholddown><thresholdup>{up}</thresholdup><area>20</area></AbsBlobDefect1>";
        const string Light = "<RelBlobDefect1><enabled>true</enabled><defectID>2</defectID><contrast>亮瑕疵</contrast><matrixwidth>35</matrixwidth><matrixheight>35</matrixheight><threfun>30</threfun><areafun>20</areafun></RelBlobDefect1>";

        // a bright wafer with a dark 30x30 blob in the second strip and a light 20x20 blob in the sixth
        static readonly byte[] Blobs = TestEnv.Frame(640, 480, 150, (100, 80, 30, 20), (300, 340, 20, 250));

        [Fact]
        public void GrayFramesGiveOneResultEachWithImageAndGlobalBoxes()
        {
            TestEnv.Setup(TestEnv.Product("gray", Dark(60) + Light));
            using var engine = new Engine();
            // The last two arguments shift the global boxes: 1000 is added to columns and 2000 to
            // rows. So the dark box at rows 100..129 and columns 80..109 becomes rows 2100..2129
            // and columns 1080..1109.
            BLL.CWP.AddProcImages(1, 1, "W01_a", new List<byte[]> { Blobs }, 1000, 2000);
            BLL.CWP.AddProcImages(2, 1, "W01_a", new List<byte[]> { TestEnv.Frame(640, 480, 150) });

            var first = engine.Next();
            var second = engine.Next();
            // Results may come back in either order, so they are swapped into big-index order.
            if (first.big == 2) (first, second) = (second, first);
            Assert.Equal((1, 1, "W01_a"), (first.big, first.pos, first.title));
            Assert.Equal(2, first.result.DefectLst.Count);
            DefectResult dark = first.result.DefectLst.Single(d => d.DefectId == 1);
            // Area 900 is the full 30 by 30 square.
            Assert.Equal((100, 80, 129, 109, 900), (dark.Row1, dark.Column1, dark.Row2, dark.Column2, dark.Area));
            Assert.Equal((2100, 1080, 2129, 1109), (dark.GlobalRow1, dark.GlobalColumn1, dark.GlobalRow2, dark.GlobalColumn2));
            DefectResult light = first.result.DefectLst.Single(d => d.DefectId == 2);
            Assert.Equal((300, 340, 319, 359), (light.Row1, light.Column1, light.Row2, light.Column2));

            Assert.Equal(2, second.big);
            Assert.Empty(second.result.DefectLst);
            Assert.Empty(engine.Events);

            // a frame of a position added after Init is skipped, and the frames after it are still inspected
            AppCfg.Cfg.CurrProduct.Positions.Add(new PositionInfo { id = 2, ChannelCount = 1, ShmWidth = 640, ShmHeight = 480, LightModelEnables = new List<bool> { true } });
            // The position 2 frame gives no result, so the next one seen is big index 4.
            BLL.CWP.AddProcImages(3, 2, "W01_a", new List<byte[]> { Blobs });
            BLL.CWP.AddProcImages(4, 1, "W01_a", new List<byte[]> { Blobs });
            Assert.Equal(4, engine.Next().big);
        }

        [Fact]
        public void ChangeProductChecksTheNextFrameWithTheNewSettings()
        {
            TestEnv.Setup(TestEnv.Product("loose", Dark(60)), TestEnv.Product("strict", Dark(10)));
            using var engine = new Engine();
            // Switching to product 1, the one already loaded, returns false and fills msg.
            Assert.False(BLL.ChangeProduct(1, out string msg, true));
            Assert.NotEmpty(msg);

            BLL.CWP.AddProcImages(1, 1, "W02", new List<byte[]> { Blobs });
            Assert.Single(engine.Next().result.DefectLst);

            Assert.True(BLL.ChangeProduct(2, out msg, true), msg);
            Assert.Equal("strict", AppCfg.Cfg.CurrProduct.name);
            BLL.CWP.AddProcImages(2, 1, "W02", new List<byte[]> { Blobs });
            // The strict check's upper threshold of 10 is below the blob's gray 20, so the same
            // frame now has no defect.
            Assert.Empty(engine.Next().result.DefectLst);
        }
    }
}

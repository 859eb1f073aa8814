/*
 * Tests ImgProcUtil's grouping of chip matches into rows, its mean, corner and colour-plane
 * helpers, and the level ordering of SmallInfo, against a 640x480 product. Load writes a product
 * whose NG classes 1 and 2 sit at levels 2 and 1 and requires ReadCfg to succeed, so every test
 * calls it first. The sorting test builds match coordinates as HTuples with Tuple and reads the
 * rows back from ResultInfo.SmallsByRow.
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
    public class ChipGridTests
    {
        const int W = 640, H = 480;

        static ProductInfo Load()
        {
            // Class 2 has the lower NGLevel of the two NG classes, 1 against 2;
            // SmallInfoTakesTheLowestLevel relies on that.
            TestEnv.Setup(TestEnv.Product("grid", "", W, H, ngClasses:
                "<DefectClass><ID>0</ID><DefectName>OK</DefectName></DefectClass>" +
                "<DefectClass><ID>1</ID><DefectName>脏污</DefectName><NGLevel>2</NGLevel></DefectClass>" +
                "<DefectClass><ID>2</ID><DefectName>崩边</DefectName><NGLevel>1</NGLevel></DefectClass>"));
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, false, true), msg);
            return AppCfg.Cfg.CurrProduct;
        }

        /// <summary>
        /// Concatenates the values in their given order, so index i of every tuple built from one
        /// sequence refers to the same match.
        /// </summary>
        static HTuple Tuple(IEnumerable<double> v) => v.Aggregate(new HTuple(), (t, x) => t.TupleConcat(new HTuple(x)));

        [Fact]
        public void SortMatchPlusPutsA3x4GridIntoRowsLeftToRight()
        {
            var product = Load();
            var pos = product.GetPos(1);
            (pos.DistanceX, pos.DistanceY, pos.CropWidth, pos.CropHeight) = (100, 80, 40, 30);
            // The model and contour files go under 1/Pos1, relative to the working directory,
            // before sorting; each row is later expected to carry a ChipModel.
            Directory.CreateDirectory("1/Pos1");
            File.WriteAllBytes("1/Pos1/chip.shm", new byte[] { 1, 2, 3 });
            File.WriteAllBytes("1/Pos1/model_contour_0.hobj", new byte[] { 4 });
            // 12 matches on rows 100/180/260 and columns 150..450, a pixel or two off, scrambled; the first (the seed) is mid-grid
            var cells = Enumerable.Range(0, 12).OrderBy(i => (i * 5 + 6) % 12).ToArray();
            // The order works out to cells 6, 11, 4, 9, 2, 7, 0, 5, 10, 3, 8, 1. Cell 6 sits in
            // grid row 1, column 2 at (179, 350), and cell 11 at (261, 452).
            var rows = Tuple(cells.Select(i => 100 + 80 * (i / 4) + i % 3 - 1.0));
            var cols = Tuple(cells.Select(i => 150 + 100 * (i % 4) + i % 2 * 2.0));
            // The same all-zero tuple fills both remaining per-match arguments.
            var zeros = Tuple(cells.Select(i => 0.0));
            var result = new ResultInfo { CmdIndex = "7", WaferTitle = "W1", SmallsByRow = new Dictionary<int, SmallInfoMap>() };
            // One uniform grey-200 frame, from which each chip's crop is taken.
            result.Imgs.Add(TestEnv.Image(TestEnv.Frame(W, H, 200)));
            // the template's regions for position 1: one list per channel
            var regions = new ParamFile { Regions = { [1] = new List<List<HRegion>> { new List<HRegion>() } } };
            // result is passed by ref, and its SmallsByRow is filled with rows keyed from 1.
            ImgProcUtil.SortMatchPlus(product, rows, cols, zeros, zeros, ref result, regions);

            Assert.Equal(new[] { 1, 2, 3 }, result.SmallsByRow.Keys.OrderBy(k => k));
            for (int r = 1; r <= 3; r++)
            {
                var row = result.SmallsByRow[r];
                // Columns are rounded to tens to absorb the 0 or 2 px offsets, e.g. 452 / 10 =
                // 45.2, rounded to 45, gives 450. The expected order shows each row running left
                // to right.
                Assert.Equal(new[] { 150, 250, 350, 450 }, row.SmallInfos.Select(s => (int)Math.Round(s.Column / 10) * 10));
                // Row values stray at most 1 px from 100, 180 or 260, inside the 2 px tolerance.
                Assert.All(row.SmallInfos, s => Assert.Equal(100 + 80 * (r - 1), s.Row, 2.0));
                Assert.NotNull(row.ChipModel);
                // save_ng is on by default: each chip carries its crop of the frame
                row.SmallInfos[0].Imgs[0].GetImageSize(out int cw, out int ch);
                // The crop is one pixel wider and taller than CropWidth by CropHeight: 41x31 for
                // 40x30.
                Assert.Equal((41, 31), (cw, ch));
            }

            // a right neighbour 3 px lower (358°) joins the row; a second match in the left cell is kept as a row of its own
            var four = new[] { 200.0, 300, 100, 95 };
            // The same result is reused, and afterwards it holds only the rows from these four
            // matches, none of the twelve from the first call.
            ImgProcUtil.SortMatchPlus(product, Tuple(new[] { 100.0, 103, 100, 100 }), Tuple(four), Tuple(four.Select(c => 0.0)), Tuple(four.Select(c => 0.0)), ref result, regions);
            // (100, 200) starts the row; 300 at row 103 is about 1.7° off horizontal (atan(3/100))
            // and joins it. 100 and 95 both fall in the left cell, so the later 95 forms a row of
            // its own.
            Assert.Equal(new[] { new[] { 100.0, 200, 300 }, new[] { 95.0 } }, result.SmallsByRow.OrderBy(r => r.Key).Select(r => r.Value.SmallInfos.Select(s => s.Column).ToArray()));
        }

        [Fact]
        public unsafe void ImageHelpersGiveMeanCornersAndChannels()
        {
            Load();
            // A grey-100 frame with a 20x20 square of grey 40 at rows 50..69, columns 60..79.
            var img = TestEnv.Image(TestEnv.Frame(W, H, 100, (50, 60, 20, 40)));
            var box = new HRegion();
            box.GenRectangle1(50, 60, 69, 99);   // half on the dark square
            // 800 pixels, 400 at grey 40 and 400 at grey 100, give a mean of 70.
            Assert.Equal(70, ImgProcUtil.GetMean(img, box), 3);
            // A null image gives a mean of 0 rather than an exception.
            Assert.Equal(0, ImgProcUtil.GetMean(null, box));

            double phi = ImgProcUtil.GetRect2Point(box, out HTuple pr, out HTuple pc);
            // An axis-aligned box gives an angle whose sine is 0, whichever of the two directions
            // is reported.
            Assert.Equal(0, Math.Sin(phi), 3);
            var corners = new[] { (50, 60), (69, 60), (50, 99), (69, 99) };   // by row + column
            for (int i = 0; i < 4; i++)
            {
                // Corners come back ordered by row, then column, each within half a pixel.
                Assert.Equal(corners[i].Item1, pr[i].D, 0.5);
                Assert.Equal(corners[i].Item2, pc[i].D, 0.5);
            }

            // A single-channel image does not split into colour planes, so DecImage returns false
            // and r stays null.
            Assert.False(ImgProcUtil.DecImage(img, out var r, out _, out _, out _, out _, out _));
            Assert.Null(r);
            byte[] R = TestEnv.Frame(W, H, 200), G = TestEnv.Frame(W, H, 100), B = TestEnv.Frame(W, H, 50);
            var rgb = new HImage();
            // fixed pins the three arrays so their addresses stay valid during the GenImage3 call.
            fixed (byte* pR = R, pg = G, pb = B) rgb.GenImage3("byte", W, H, (IntPtr)pR, (IntPtr)pg, (IntPtr)pb);
            Assert.True(ImgProcUtil.DecImage(rgb, out r, out var g, out var b, out _, out var s, out var v));
            // The fourth plane, v, equals the largest channel, 200.
            Assert.Equal(new[] { 200.0, 100, 50, 200 }, new[] { r, g, b, v }.Select(i => ImgProcUtil.GetMean(i, box)));
            // The expected 191 matches (200 − 50) / 200 × 255 = 191.25.
            Assert.Equal(191, ImgProcUtil.GetMean(s, box), 0);
        }

        [Fact]
        public void SmallInfoTakesTheLowestLevel()
        {
            Load();
            var s = new SmallInfo { DefectLst = new List<int> { 1, 9, 2 } };   // 9 is no class of the product
            // Classes 1 (level 2) and 2 (level 1) are known, and 2, with the lower level, becomes
            // defectID. NLevels comes out as {1, 2} with nothing for 9, and DefectLst keeps its
            // order.
            s.SortNGLevel();
            Assert.Equal(2, s.defectID);
            Assert.Equal(new[] { 1, 2 }, s.NLevels);
            Assert.Equal(new[] { 1, 9, 2 }, s.DefectLst);

            s = new SmallInfo();
            // With no entries, DLInfo ends up with DefectID 0.
            s.SortDefectLevel();
            Assert.Equal(0, s.DLInfo.DefectID);
            s.AllDefectLevel.Add(new DefectLevelInfo(1, 1, 5, 0, "5", 0));
            s.AllDefectLevel.Add(new DefectLevelInfo(2, 2, 3, 1, "3", 0));
            // The entry built as (2, 2, 3, …) has the lower LevelID, 3 against 5, and supplies
            // both defectID and DLInfo.ID.
            s.SortDefectLevel();
            Assert.Equal((2, 3, 2), (s.defectID, s.DLInfo.LevelID, s.DLInfo.ID));
            // of two entries at the lowest level the first one decides
            s.AllDefectLevel.Add(new DefectLevelInfo(3, 1, 3, 0, "3", 0));
            s.AllDefectLevel.Add(new DefectLevelInfo(4, 1, 7, 0, "7", 0));
            s.SortDefectLevel();
            // Entry 3 ties entry 2 at level 3 but was added later, so defectID and DLInfo.ID stay
            // 2.
            Assert.Equal((2, 2), (s.defectID, s.DLInfo.ID));
        }
    }
}

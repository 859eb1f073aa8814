/*
 * Runs DefectTool's blob checks on 100x100 frames of grey 150 that carry dark squares of grey 20.
 * Each test builds a check from Dark or from a DefectRelInfo, sets the one rule it is about, and
 * calls FindAbsBlobDefect or FindRelBlobDefect. It then reads Found, funtype and the result areas
 * from the DefectData. The constructor sets up the test product and requires ReadCfg to succeed
 * before any check runs.
 */
using HalconDotNet;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    /// <summary>The count, area, share, sum and feature rules of the blob checks.</summary>
    public class BlobRulesTests
    {
        readonly DefectTool tool = new DefectTool();

        public BlobRulesTests()
        {
            TestEnv.Setup(TestEnv.Product("rules", ""));
            // ReadCfg's message becomes the assertion text, so a failed load reports its reason.
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, false, true), msg);
        }

        /// <summary>
        /// Each square is (top row, left column, side, grey value) on a 100x100 frame of grey 150;
        /// with no squares the frame is uniform.
        /// </summary>
        static HImage Image(params (int row, int col, int size, byte value)[] squares) => TestEnv.Image(TestEnv.Frame(100, 100, 150, squares), 100, 100);

        /// <summary>
        /// The threshold window 0..60 takes the grey-20 squares and not the grey-150 background.
        /// The area, share and sum limits start at 0, and each test sets the one it checks.
        /// </summary>
        static DefectAbsInfo Dark() => new DefectAbsInfo { enabled = true, defectID = 1, thresholddown = 0, thresholdup = 60, area = 0, areaScale = 0, areaAdd = 0 };

        [Fact]
        public void ReversedAreaCheckFiresOnAnEmptyThresholdBecauseItHasNoBlobs()
        {
            DefectAbsInfo check = Dark();
            check.areaReverse = true;
            // With no squares the threshold is empty, and the reversed check reports that as a
            // finding with no result regions.
            tool.FindAbsBlobDefect(check, Image(), out DefectData clean);
            Assert.True(clean.Found);
            Assert.Equal("静态面积取反", clean.funtype);
            Assert.Empty(clean.defectResults);
            // One 5x5 dark square makes a blob, so the reversed check no longer fires.
            tool.FindAbsBlobDefect(check, Image((10, 10, 5, 20)), out DefectData dirty);
            Assert.False(dirty.Found);
        }

        [Fact]
        public void ShareAndSumChecksMergeTheBlobs()
        {
            // two 25x25 blobs: 1250 pixels together, 12% of the 101x101 check area
            HImage two = Image((10, 10, 25, 20), (60, 60, 25, 20)), one = Image((10, 10, 25, 20));
            DefectAbsInfo share = Dark();
            // A share limit of 10 is passed by the two blobs, about 12% (1250 of 10201 pixels). A
            // single 625-pixel blob covers about 6% and is not.
            share.areaScale = 10;
            tool.FindAbsBlobDefect(share, two, out DefectData found);
            // The two blobs come back as one result whose area is their sum, 625 + 625.
            Assert.Equal(("静态面积比例", 1, 1250), (found.funtype, found.defectResults.Count, found.defectResults[0].Area));
            tool.FindAbsBlobDefect(share, one, out found);
            Assert.False(found.Found);

            DefectAbsInfo sum = Dark();
            // A sum limit of 1000 is reached by the 1250 pixels; setting areaAddMax to 1200, below
            // that total, makes the same image pass clean.
            sum.areaAdd = 1000;
            tool.FindAbsBlobDefect(sum, two, out found);
            Assert.Equal(("静态面积累加", 1250), (found.funtype, found.defectResults[0].Area));
            sum.areaAddMax = 1200;
            tool.FindAbsBlobDefect(sum, two, out found);
            Assert.False(found.Found);

            // A relative check with a 35x35 matrix and contrast 30; its share rule yields the same
            // merged 1250-pixel result as the absolute check.
            DefectRelInfo rel = new DefectRelInfo { enabled = true, defectID = 2, matrixwidth = 35, matrixheight = 35, threfun = 30, areafunScale = 10, areafunAdd = 0 };
            tool.FindRelBlobDefect(rel, two, out found);
            Assert.Equal(("动态面积比例", 1250), (found.funtype, found.defectResults[0].Area));
            rel.areafunScale = 0;
            // A sum limit of 1300 is above the 1250 merged pixels, so nothing is found.
            rel.areafunAdd = 1300;
            tool.FindRelBlobDefect(rel, two, out found);
            Assert.False(found.Found);
        }

        [Fact]
        public void DynamicCountCheckReportsEachCountedBlob()
        {
            // With num2 = 1 and num2area = 10 against two 625-pixel squares, each square is listed
            // as its own result instead of being merged as in the share and sum checks.
            DefectRelInfo rel = new DefectRelInfo { enabled = true, defectID = 2, matrixwidth = 35, matrixheight = 35, threfun = 30, num2 = 1, num2area = 10 };
            tool.FindRelBlobDefect(rel, Image((10, 10, 25, 20), (60, 60, 25, 20)), out DefectData found);
            Assert.Equal(("动态个数", 2, 625), (found.funtype, found.defectResults.Count, found.defectResults[1].Area));
        }

        [Fact]
        public void FeatureFilterKeepsABlobThatPassesAnyFeatureButAllNeedsEvery()
        {
            // a square's circularity is about 0.64, below the 0.9 asked for; every other feature passes
            HImage square = Image((40, 40, 12, 20));
            // The 12x12 square gives a 144-pixel blob, above the area limit of 10 in both checks.
            DefectAbsInfo abs = Dark();
            abs.area = 10;
            abs.Features.CircularityDown = 0.9;
            DefectRelInfo rel = new DefectRelInfo { enabled = true, defectID = 2, matrixwidth = 35, matrixheight = 35, threfun = 30, areafun = 10, areafunScale = 0, areafunAdd = 0 };
            rel.Features.CircularityDown = 0.9;

            // Under the default condition one passing feature keeps the blob, so both checks
            // report it despite the failed circularity.
            tool.FindAbsBlobDefect(abs, square, out DefectData any);
            Assert.Equal(("静态面积", 144), (any.funtype, any.defectResults[0].Area));
            tool.FindRelBlobDefect(rel, square, out any);
            Assert.Equal("动态面积", any.funtype);

            // With 满足所有 every feature must pass, and the failed circularity alone now drops the
            // blob in both checks.
            abs.Features.Condition = ConditionType.满足所有;
            rel.Features.Condition = ConditionType.满足所有;
            tool.FindAbsBlobDefect(abs, square, out DefectData all);
            Assert.False(all.Found);
            tool.FindRelBlobDefect(rel, square, out all);
            Assert.False(all.Found);
        }
    }
}

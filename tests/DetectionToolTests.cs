using System;
using System.ComponentModel;
using System.Linq;
using HalconDotNet;
using Sense.Algorithm.Silicon;
using Xunit;

namespace Sense.Algorithm.Silicon.Tests
{
    public class DetectionToolTests
    {
        const int W = 400, H = 300;

        // The first check group of the product, as product.xml fills it when the settings load offline.
        static ChannelDefectInfo Load(string checks)
        {
            TestEnv.Setup(TestEnv.Product("detect", checks, W, H));
            Assert.True(AppCfg.Instance.ReadCfg(out string msg, false, true), msg);
            return AppCfg.Cfg.CurrProduct.Positions[0].MulRegions[0];
        }

        // A gray frame with a little noise; dark rectangles (row, col, rows, cols) drawn in at gray 20.
        static HImage Image(byte gray, params (int r, int c, int h, int w)[] dark)
        {
            var rnd = new Random(7);
            var f = new byte[W * H];
            for (int i = 0; i < f.Length; i++) f[i] = (byte)(gray + rnd.Next(-3, 4));
            foreach (var d in dark)
                for (int r = d.r; r < d.r + d.h; r++)
                    for (int c = d.c; c < d.c + d.w; c++) f[r * W + c] = 20;
            return TestEnv.Image(f, W, H);
        }

        [Fact]
        public void ScratchesFindsOneThinDarkLineInRegionAndContourMode()
        {
            var info = Load("<ScratchesDefect><enabled>true</enabled><contrast>暗瑕疵</contrast></ScratchesDefect>").ScratchesDefect;
            var chip = new HRegion();
            chip.GenRectangle1(10, 10, H - 11, W - 11);
            var tool = new DefectTool();
            foreach (var (contour, derivate) in new[] { (false, false), (true, false), (false, true), (true, true) })
            {
                info.selectType = contour;
                info.useDerivate = derivate;
                // a scratch two pixels wide and 120 long
                tool.FindScratchesDefect(info, chip, Image(100, (150, 140, 2, 120)).ReduceDomain(chip), out DefectData d);
                Assert.True(d.Found && d.DefectCount == 1, $"contour {contour}, derivate {derivate}: {d.DefectCount}");
                // a scratch broken by a 7 pixel gap counts once; a clean chip has none (with useDerivate the
                // gradient of its noise is stretched to 0..255, so only without it)
                if (derivate) continue;
                tool.FindScratchesDefect(info, chip, Image(100, (150, 140, 2, 55), (150, 202, 2, 58)).ReduceDomain(chip), out d);
                Assert.Equal(1, d.DefectCount);
                tool.FindScratchesDefect(info, chip, Image(100).ReduceDomain(chip), out d);
                Assert.False(d.Found, $"clean, contour {contour}: {d.DefectCount}");
            }
        }

        // the property grid's context while it edits the scratch entry of a check group
        sealed class Grid(object group) : ITypeDescriptorContext
        {
            public object Instance => group;
            public PropertyDescriptor PropertyDescriptor => TypeDescriptor.GetProperties(group)["ScratchesDefect"];
            public IContainer Container => null;
            public void OnComponentChanged() { }
            public bool OnComponentChanging() => true;
            public object GetService(Type t) => null;
        }

        [Fact]
        public void ScratchesSummaryEditKeepsTheSettingsItDoesNotShow()
        {
            var group = Load("<ScratchesDefect><low>2</low><whRatio>8</whRatio></ScratchesDefect>");
            var converter = TypeDescriptor.GetConverter(group.ScratchesDefect);
            var text = converter.ConvertToString(group.ScratchesDefect).Replace("缺陷类型:0", "缺陷类型:3");
            var edited = (ScratchesInfo)converter.ConvertFrom(new Grid(group), null, text);
            Assert.Equal((3, 2.0, 8.0), (edited.defectID, edited.low, edited.whRatio));
        }

        [Fact]
        public void FFTFindsADarkSpotInTheMovedRegionAndPlacesIt()
        {
            var info = Load("<FFTDefect><enabled>true</enabled><threshold>60</threshold><area>400</area></FFTDefect>").FFTDefect;
            AppCfg.Cfg.showMode = true;
            // the region template, moved by the caller's transform to rows 140..259, columns 190..349
            var template = new HRegion();
            template.GenRectangle1(40, 40, 159, 199);
            var move = new HHomMat2D();
            move.VectorAngleToRigid(0, 0, 0, 100, 150, 0);
            var tool = new DefectTool();
            Assert.True(tool.FindFFTDefect(info, template, Image(150, (180, 250, 30, 30)), move, out DefectData d));
            Assert.True(d.Found);
            var spot = Assert.Single(d.flawInfos);
            Assert.Equal((180L, 250L, 209L, 279L), (spot.Rows.LArr.Min(), spot.Cols.LArr.Min(), spot.Rows.LArr.Max(), spot.Cols.LArr.Max()));
            Assert.True(tool.FindFFTDefect(info, template, Image(150, (60, 60, 30, 30)), move, out d));
            Assert.False(d.Found);
            AppCfg.Cfg.showMode = false;
        }
    }
}

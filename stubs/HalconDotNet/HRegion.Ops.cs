// Stand-in for the HALCON image library: region operators (morphology, connectivity, shape features, contours).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion
    {
        /// <summary>One region from an image file: pixels with gray value &gt;= 128 (white) belong to it.</summary>
        public void ReadRegion(string fileName)
        {
            // This stub reads an ordinary image file and keeps the pixels with gray value 128 or
            // more, unlike HALCON's read_region, which reads regions stored in HALCON's own region
            // file format.
            var img = ImageFile.Read(fileName);
            items = new[] { Region.FromMask(img.Ch[0].Select(v => v >= 128).ToArray(), img.Width, img.Height, 0, 0) };
        }
        public void GenRectangle2(double row, double column, double phi, double length1, double length2)
        {
            items = new[] { Region.Rect2Region(row, column, phi, length1, length2) };
        }
        public void GenRegionPoints(HTuple rows, HTuple columns)
        {
            double[] r = rows.DArr, c = columns.DArr;
            if (r.Length != c.Length) throw new HOperatorException("GenRegionPoints: tuple lengths differ");
            var runs = new List<(int, int, int)>(r.Length);
            for (int i = 0; i < r.Length; i++) { int x = (int)Math.Floor(c[i] + 0.5); runs.Add(((int)Math.Floor(r[i] + 0.5), x, x)); }
            items = new[] { Region.FromRuns(runs) };
        }
        public HRegion Connection() => new HRegion(Regs.SelectMany(r => r.Components()).ToArray());
        public HRegion ClosingCircle(double radius) => Map(a => a.Dilate(radius).Erode(radius));
        public HRegion OpeningCircle(double radius) => Map(a => a.Erode(radius).Dilate(radius));
        public HRegion ErosionCircle(double radius) => Map(a => a.Erode(radius));
        public HRegion Skeleton() => Map(a => a.Skeleton());
        /// <summary>
        /// The interpolate argument is ignored in this stub, unlike HALCON, where it chooses how
        /// region pixels are mapped.
        /// </summary>
        public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate) => Map(a => a.Affine(homMat2D));
        public HRegion SelectShape(string features, string operation, double min, double max)
        {
            var f = new[] { features };
            return new HRegion(Regs.Where(r => { double v = r.Features(f)[0]; return v >= min && v <= max; }).ToArray());
        }
        public HRegion SelectShapeStd(string shape, double percent)
        {
            // Any shape other than "max_area" throws here, unlike HALCON, which also offers
            // "rectangle1" and "rectangle2".
            if (shape != "max_area") throw new HOperatorException("SelectShapeStd: unsupported shape " + shape);
            var r = Regs;
            if (r.Length == 0) return new HRegion(new Region[0]);
            int best = 0;
            for (int i = 1; i < r.Length; i++) if (r[i].Area > r[best].Area) best = i;
            return new HRegion(r[best]);
        }
        /// <summary>For each region, the listed features in order.</summary>
        public HTuple RegionFeatures(HTuple features)
        {
            var names = features.Values.Select(x => x.ToString()).ToArray();
            return HTuple.Of(Regs.SelectMany(r => r.Features(names)));
        }
        public double RegionFeatures(string features) => Single.Features(new[] { features })[0];
        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2)
        {
            Single.Rect2(out row, out column, out phi, out length1, out length2);
        }
        public void SmallestCircle(out HTuple row, out HTuple column, out HTuple radius)
        {
            var r = Regs; var v = new double[3][];
            for (int k = 0; k < 3; k++) v[k] = new double[r.Length];
            for (int i = 0; i < r.Length; i++) r[i].SmallestCircle(out v[0][i], out v[1][i], out v[2][i]);
            row = HTuple.Of(v[0]); column = HTuple.Of(v[1]); radius = HTuple.Of(v[2]);
        }
        /// <summary>Pairwise minimum distance (a single second region serves every first region).</summary>
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            Region[] a = Regs, b = regions2.Regs;
            if (b.Length != 1 && b.Length != a.Length) throw new HOperatorException("DistanceRrMin: object counts differ");
            var d = new double[a.Length]; var p = new long[4][];
            for (int k = 0; k < 4; k++) p[k] = new long[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                d[i] = a[i].Distance(b[b.Length == 1 ? 0 : i], out int r1, out int c1, out int r2, out int c2);
                p[0][i] = r1; p[1][i] = c1; p[2][i] = r2; p[3][i] = c2;
            }
            row1 = HTuple.Of(p[0]); column1 = HTuple.Of(p[1]); row2 = HTuple.Of(p[2]); column2 = HTuple.Of(p[3]);
            return HTuple.Of(d);
        }
        public HXLDCont GenContourRegionXld(string mode)
        {
            // Only "border" is accepted here; HALCON also offers "center" and "border_holes",
            // which this stub rejects with an exception.
            if (mode != "border") throw new HOperatorException("GenContourRegionXld: unsupported mode " + mode);
            return new HXLDCont(Regs.Where(r => !r.IsEmpty).Select(r => r.BorderContour()).ToArray());
        }
        public HTuple Intensity(HImage image, out HTuple deviation)
        {
            var s = Regs.Select(r => Gray(r, image, 0)).ToArray();
            deviation = HTuple.Of(s.Select(x => x[1]));
            return HTuple.Of(s.Select(x => x[0]));
        }
        public double Intensity(HImage image, out double deviation)
        {
            var s = Gray(Single, image, 0);
            deviation = s[1];
            return s[0];
        }
        public void MinMaxGray(HImage image, HTuple percent, out HTuple min, out HTuple max, out HTuple range)
        {
            var s = Regs.Select(r => Gray(r, image, percent.D)).ToArray();
            min = HTuple.Of(s.Select(x => x[2])); max = HTuple.Of(s.Select(x => x[3])); range = HTuple.Of(s.Select(x => x[3] - x[2]));
        }

        /// <summary>Mean, population deviation, minimum and maximum of channel 1 over region ∩ domain; min/max skip percent % at each end.</summary>
        internal static double[] Gray(Region region, HImage image, double percent)
        {
            var im = image.First; var g = im.Ch[0]; var r = region.Intersect(im.Domain);
            double n = 0, s = 0, s2 = 0, lo = double.MaxValue, hi = double.MinValue;
            for (int i = 0; i < r.RunCount; i++)
                for (int o = r.Rows[i] * im.Width, c = r.Cs[i]; c <= r.Ce[i]; c++)
                {
                    double v = g[o + c];
                    n++; s += v; s2 += v * v;
                    if (v < lo) lo = v; if (v > hi) hi = v;
                }
            if (n == 0) return new double[4];
            if (percent > 0)
            {
                var all = new List<float>();
                for (int i = 0; i < r.RunCount; i++) for (int o = r.Rows[i] * im.Width, c = r.Cs[i]; c <= r.Ce[i]; c++) all.Add(g[o + c]);
                all.Sort();
                int cut = (int)(all.Count * Math.Min(percent, 50) / 100);
                lo = all[cut]; hi = all[all.Count - 1 - cut];
            }
            double m = s / n;
            return new[] { m, Math.Sqrt(Math.Max(0, s2 / n - m * m)), lo, hi };
        }
    }
}

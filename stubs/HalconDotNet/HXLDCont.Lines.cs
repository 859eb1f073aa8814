// Stand-in for the HALCON image library: joining and selecting line contours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HXLDCont
    {
        /// <summary>
        /// Joins contours that continue each other: the gap between facing end points is at most maxDistAbs and at
        /// most maxDistRel times the longer contour's length, each facing end point lies within maxShift of the other
        /// contour's regression line, and the two lines differ by at most maxAngle. Joins in passes: a pass compares
        /// each pair once and keeps joining into the grown contour; passes repeat until one joins nothing.
        /// </summary>
        public HXLDCont UnionCollinearContoursXld(double maxDistAbs, double maxDistRel, double maxShift, double maxAngle, string mode)
        {
            var list = Conts.ToList();
            for (bool joined = true; joined;)
            {
                joined = false;
                for (int i = 0; i < list.Count; i++)
                    for (int j = i + 1; j < list.Count; j++)
                    {
                        var m = Join(list[i], list[j], maxDistAbs, maxDistRel, maxShift, maxAngle);
                        if (m != null) { list[i] = m; list.RemoveAt(j--); joined = true; }
                    }
            }
            return new HXLDCont(list.ToArray());
        }

        static Contour Join(Contour a, Contour b, double abs, double rel, double shift, double angle)
        {
            double limit = Math.Min(abs, rel * Math.Max(Length(a), Length(b)));
            foreach (var A in new[] { a, Reverse(a) })
                foreach (var B in new[] { b, Reverse(b) })
                {
                    // A ends at the gap, B starts there
                    double gr = B.Rows[0] - A.Rows[^1], gc = B.Cols[0] - A.Cols[^1];
                    if (Math.Sqrt(gr * gr + gc * gc) > limit) continue;
                    var (ar, ac, amr, amc) = Line(A); var (br, bc, bmr, bmc) = Line(B);
                    if (ar * br + ac * bc < Math.Cos(angle) || Math.Abs((B.Rows[0] - amr) * ac - (B.Cols[0] - amc) * ar) > shift
                        || Math.Abs((A.Rows[^1] - bmr) * bc - (A.Cols[^1] - bmc) * br) > shift) continue;
                    return new Contour(A.Rows.Concat(B.Rows).ToArray(), A.Cols.Concat(B.Cols).ToArray());
                }
            return null;
        }

        static Contour Reverse(Contour c) => new Contour(c.Rows.Reverse().ToArray(), c.Cols.Reverse().ToArray());

        static double Length(Contour c)
        {
            double l = 0;
            for (int i = 1; i < c.Rows.Length; i++) l += Math.Sqrt(Math.Pow(c.Rows[i] - c.Rows[i - 1], 2) + Math.Pow(c.Cols[i] - c.Cols[i - 1], 2));
            return l;
        }

        // Regression line of the points: unit direction, oriented from the first point to the last ((0,0) for one
        // point), and the centroid it passes through.
        static (double r, double c, double mr, double mc) Line(Contour k)
        {
            int n = k.Rows.Length;
            double mr = k.Rows.Average(), mc = k.Cols.Average(), srr = 0, scc = 0, src = 0;
            for (int i = 0; i < n; i++)
            {
                double dr = k.Rows[i] - mr, dc = k.Cols[i] - mc;
                srr += dr * dr; scc += dc * dc; src += dr * dc;
            }
            double phi = 0.5 * Math.Atan2(2 * src, srr - scc), r = Math.Cos(phi), c = Math.Sin(phi);
            if (n < 2) r = c = 0;
            return r * (k.Rows[n - 1] - k.Rows[0]) + c * (k.Cols[n - 1] - k.Cols[0]) < 0 ? (-r, -c, mr, mc) : (r, c, mr, mc);
        }

        /// <summary>"contour_length": keeps the contours whose polyline length lies in [min1, max1].</summary>
        public HXLDCont SelectContoursXld(string feature, double min1, double max1, double min2, double max2)
        {
            if (feature != "contour_length") throw new HOperatorException("SelectContoursXld: unsupported feature " + feature);
            return new HXLDCont(Conts.Where(c => Length(c) >= min1 && Length(c) <= max1).ToArray());
        }
    }
}

// Stand-in for the HALCON image library: region geometry (hull, oriented rectangles, shape features, contours, rasters).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    internal sealed partial class Region
    {
        static int Round(double x) => (int)Math.Floor(x + 0.5);
        static double Cross((double r, double c) o, (double r, double c) a, (double r, double c) b) => (a.r - o.r) * (b.c - o.c) - (a.c - o.c) * (b.r - o.r);

        /// <summary>Convex hull of the pixel centres without collinear points (one or two points when degenerate).</summary>
        public List<(double r, double c)> Hull()
        {
            var p = new List<(double r, double c)>(2 * Rows.Length);
            for (int i = 0; i < Rows.Length; i++) { p.Add((Rows[i], Cs[i])); if (Ce[i] != Cs[i]) p.Add((Rows[i], Ce[i])); }
            if (p.Count < 3) return p;   // the run ends are already sorted by row, then column
            var h = new List<(double r, double c)>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = h.Count;
                for (int k = 0; k < p.Count; k++)
                {
                    var q = p[pass == 0 ? k : p.Count - 1 - k];
                    while (h.Count >= start + 2 && Cross(h[h.Count - 2], h[h.Count - 1], q) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(q);
                }
                h.RemoveAt(h.Count - 1);
            }
            return h;
        }

        /// <summary>Number of pixel centres inside or on the convex hull.</summary>
        static long HullPixels(List<(double r, double c)> h)
        {
            if (h.Count == 1) return 1;
            if (h.Count == 2) { long a = (long)Math.Abs(h[1].r - h[0].r), b = (long)Math.Abs(h[1].c - h[0].c); while (b != 0) (a, b) = (b, a % b); return a + 1; }
            long n = 0;
            for (int r = (int)h.Min(q => q.r), r2 = (int)h.Max(q => q.r); r <= r2; r++)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                for (int k = 0; k < h.Count; k++)
                {
                    var a = h[k]; var b = h[(k + 1) % h.Count];
                    if (r < Math.Min(a.r, b.r) || r > Math.Max(a.r, b.r)) continue;
                    double c0 = a.r == b.r ? a.c : a.c + (r - a.r) * (b.c - a.c) / (b.r - a.r), c1 = a.r == b.r ? b.c : c0;
                    lo = Math.Min(lo, Math.Min(c0, c1)); hi = Math.Max(hi, Math.Max(c0, c1));
                }
                n += (long)Math.Floor(hi + 1e-9) - (long)Math.Ceiling(lo - 1e-9) + 1;
            }
            return n;
        }

        /// <summary>Minimum-area oriented rectangle on the pixel centres; phi in (-pi/2, pi/2], len1 &gt;= len2.</summary>
        public void Rect2(out double row, out double col, out double phi, out double len1, out double len2)
        {
            row = col = phi = len1 = len2 = 0;
            var h = Hull();
            if (h.Count == 0) return;
            if (h.Count == 1) { row = h[0].r; col = h[0].c; return; }
            double best = double.MaxValue;
            for (int k = 0; k < h.Count; k++)
            {
                var a = h[k]; var b = h[(k + 1) % h.Count];
                double ur = b.r - a.r, uc = b.c - a.c, l = Math.Sqrt(ur * ur + uc * uc);
                ur /= l; uc /= l;
                double u0 = double.MaxValue, u1 = double.MinValue, v0 = double.MaxValue, v1 = double.MinValue;
                foreach (var q in h)
                {
                    double u = q.r * ur + q.c * uc, v = -q.r * uc + q.c * ur;
                    u0 = Math.Min(u0, u); u1 = Math.Max(u1, u); v0 = Math.Min(v0, v); v1 = Math.Max(v1, v);
                }
                double area = (u1 - u0) * (v1 - v0);
                if (area >= best - 1e-9) continue;
                best = area;
                double um = (u0 + u1) / 2, vm = (v0 + v1) / 2, lu = (u1 - u0) / 2, lv = (v1 - v0) / 2;
                row = um * ur - vm * uc; col = um * uc + vm * ur;
                double dr = ur, dc = uc;
                if (lu >= lv) { len1 = lu; len2 = lv; } else { len1 = lv; len2 = lu; dr = -uc; dc = ur; }
                phi = Math.Atan2(-dr, dc);
                if (phi <= -Math.PI / 2 + 1e-12) phi += Math.PI; else if (phi > Math.PI / 2 + 1e-12) phi -= Math.PI;
                phi += 0.0;
            }
        }

        /// <summary>Pixels whose centres lie in the rectangle of centre (row, col), half-lengths len1 along phi and len2 across it.</summary>
        public static Region Rect2Region(double row, double col, double phi, double len1, double len2)
        {
            double cs = Math.Cos(phi), sn = Math.Sin(phi), ext = Math.Abs(len1 * sn) + Math.Abs(len2 * cs);
            var runs = new List<(int, int, int)>();
            for (int r = (int)Math.Floor(row - ext - 1); r <= (int)Math.Ceiling(row + ext + 1); r++)
            {
                double dr = r - row, lo = double.MinValue, hi = double.MaxValue;
                // u = dc*cos - dr*sin (|u| <= len1), v = dc*sin + dr*cos (|v| <= len2)
                foreach (var (a, b0, l) in new[] { (cs, -dr * sn, len1), (sn, dr * cs, len2) })
                {
                    if (Math.Abs(a) < 1e-12) { if (Math.Abs(b0) > l + 1e-9) lo = double.MaxValue; continue; }
                    double x0 = (-l - b0) / a, x1 = (l - b0) / a;
                    lo = Math.Max(lo, Math.Min(x0, x1)); hi = Math.Min(hi, Math.Max(x0, x1));
                }
                if (lo <= hi + 1e-9) runs.Add((r, (int)Math.Ceiling(col + lo - 1e-9), (int)Math.Floor(col + hi + 1e-9)));
            }
            return FromRuns(runs);
        }

        /// <summary>Outer contour as a closed 8-connected chain of pixels (the start pixel is not repeated) and its length.</summary>
        public List<(int r, int c)> OuterChain(out double length)
        {
            int[] dr = { 0, 1, 1, 1, 0, -1, -1, -1 }, dc = { 1, 1, 0, -1, -1, -1, 0, 1 };   // E, SE, S, SW, W, NW, N, NE
            var s = (r: Rows[0], c: Cs[0]); var cur = s;
            var chain = new List<(int r, int c)> { s };
            length = 0;
            long cap = 8 * Area + 8;
            for (int d = 7, first = -1, guard = 0; guard < cap; guard++)
            {
                int start = (d & 1) == 0 ? (d + 7) % 8 : (d + 6) % 8, nd = -1;
                for (int k = 0; k < 8 && nd < 0; k++) { int t = (start + k) % 8; if (Contains(cur.r + dr[t], cur.c + dc[t])) nd = t; }
                if (nd < 0 || (cur == s && nd == first)) break;
                if (first < 0) first = nd;
                cur = (cur.r + dr[nd], cur.c + dc[nd]); d = nd;
                length += (nd & 1) == 0 ? 1 : Math.Sqrt(2);
                chain.Add(cur);
            }
            if (chain.Count > 1 && chain[chain.Count - 1] == s) chain.RemoveAt(chain.Count - 1);
            return chain;
        }

        /// <summary>HALCON region features of §4.2 (and width, height) for this region; all 0 for an empty region.</summary>
        public double[] Features(IReadOnlyList<string> names)
        {
            var res = new double[names.Count];
            if (IsEmpty) return res;
            double area = Area; var (cr, cc) = Centroid; var bb = BBox;
            List<(double r, double c)> hull = null; List<(int r, int c)> chain = null; double clen = 0;
            double[] rect = null, dist = null; Region[] bg = null;
            List<(double r, double c)> Hull_() => hull ??= Hull();
            List<(int r, int c)> Chain() => chain ??= OuterChain(out clen);
            double[] R2() { if (rect == null) { Rect2(out var a, out var b, out var p, out var l1, out var l2); rect = new[] { a, b, p, l1, l2 }; } return rect; }
            double[] Dist()   // mean and deviation of the centroid-to-contour distances
            {
                if (dist != null) return dist;
                var ch = Chain(); double s = 0, s2 = 0;
                foreach (var (r, c) in ch) { double d = Math.Sqrt((r - cr) * (r - cr) + (c - cc) * (c - cc)); s += d; s2 += d * d; }
                double m = s / ch.Count;
                return dist = new[] { m, Math.Sqrt(Math.Max(0, s2 / ch.Count - m * m)) };
            }
            Region[] Bg() => bg ??= Rect(bb.r1 - 1, bb.c1 - 1, bb.r2 + 1, bb.c2 + 1).Difference(this).Components(false);
            for (int k = 0; k < names.Count; k++)
            {
                switch (names[k])
                {
                    case "area": res[k] = area; break;
                    case "width": res[k] = bb.c2 - bb.c1 + 1; break;
                    case "height": res[k] = bb.r2 - bb.r1 + 1; break;
                    case "circularity":
                        double max2 = 0;
                        for (int i = 0; i < Rows.Length; i++)
                            foreach (int c in new[] { Cs[i], Ce[i] }) max2 = Math.Max(max2, (Rows[i] - cr) * (Rows[i] - cr) + (c - cc) * (c - cc));
                        res[k] = max2 == 0 ? 1 : Math.Min(1, area / (Math.PI * max2)); break;
                    case "roundness": res[k] = Dist()[0] == 0 ? 1 : 1 - Dist()[1] / Dist()[0]; break;
                    case "dist_deviation": res[k] = Dist()[1]; break;
                    case "compactness": Chain(); res[k] = clen * clen / (4 * Math.PI * area); break;
                    case "convexity": res[k] = area / HullPixels(Hull_()); break;
                    case "rectangularity": res[k] = Rectangularity(area, cr, cc); break;
                    case "rect2_len1": res[k] = R2()[3]; break;
                    case "rect2_len2": res[k] = R2()[4]; break;
                    case "rect2_phi": res[k] = R2()[2]; break;
                    case "holes_num": res[k] = Bg().Length - 1; break;
                    case "area_holes": res[k] = Bg().Skip(1).Sum(x => x.Area); break;
                    // Only the feature names listed above are handled here, and any other name
                    // throws. HALCON's region_features also accepts many others, such as "row",
                    // "column", "contlength" and "outer_radius".
                    default: throw new HOperatorException("RegionFeatures: unsupported feature " + names[k]);
                }
            }
            return res;
        }

        /// <summary>1 - |region Δ R| / |R| (at least 0) for the rectangle R with the region's first and second moments.</summary>
        double Rectangularity(double n, double mr, double mc)
        {
            double srr = 0, scc = 0, src = 0;
            for (int i = 0; i < Rows.Length; i++)
            {
                double a = Cs[i], b = Ce[i], k = b - a + 1, sc = k * (a + b) / 2;
                double sc2 = (b * (b + 1) * (2 * b + 1) - (a - 1) * a * (2 * a - 1)) / 6, r = Rows[i] - mr;
                srr += k * r * r; scc += sc2 - 2 * mc * sc + k * mc * mc; src += r * (sc - k * mc);
            }
            srr = srr / n + 1 / 12.0; scc = scc / n + 1 / 12.0; src /= n;   // pixels as unit squares
            double t = Math.Sqrt((srr - scc) * (srr - scc) + 4 * src * src), l1 = (srr + scc + t) / 2, l2 = (srr + scc - t) / 2;
            double theta = 0.5 * Math.Atan2(2 * src, scc - srr);   // major axis: (dc, dr) = (cos, sin)
            var rect = Rect2Region(mr, mc, -theta, Math.Sqrt(3 * l1), Math.Sqrt(3 * Math.Max(0, l2)));
            double ra = rect.Area; if (ra == 0) return 0;
            return Math.Max(0, 1 - (n + ra - 2 * Intersect(rect).Area) / ra);
        }

        /// <summary>Smallest circle around the pixel centres (randomised incremental, fixed seed).</summary>
        public void SmallestCircle(out double row, out double col, out double radius)
        {
            row = col = radius = 0;
            var p = Hull();
            if (p.Count == 0) return;
            var rnd = new Random(1);
            for (int i = p.Count - 1; i > 0; i--) { int j = rnd.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            double r0 = p[0].r, c0 = p[0].c, rad2 = 0;
            bool Out((double r, double c) q) => (q.r - r0) * (q.r - r0) + (q.c - c0) * (q.c - c0) > rad2 + 1e-9;
            void Set(double r, double c, (double r, double c) q) { r0 = r; c0 = c; rad2 = (q.r - r) * (q.r - r) + (q.c - c) * (q.c - c); }
            for (int i = 1; i < p.Count; i++)
            {
                if (!Out(p[i])) continue;
                Set(p[i].r, p[i].c, p[i]);
                for (int j = 0; j < i; j++)
                {
                    if (!Out(p[j])) continue;
                    Set((p[i].r + p[j].r) / 2, (p[i].c + p[j].c) / 2, p[i]);
                    for (int k = 0; k < j; k++)
                    {
                        if (!Out(p[k])) continue;
                        var (a, b, c) = (p[i], p[j], p[k]);
                        double d = 2 * (a.r * (b.c - c.c) + b.r * (c.c - a.c) + c.r * (a.c - b.c));
                        double a2 = a.r * a.r + a.c * a.c, b2 = b.r * b.r + b.c * b.c, c2 = c.r * c.r + c.c * c.c;
                        Set((a2 * (b.c - c.c) + b2 * (c.c - a.c) + c2 * (a.c - b.c)) / d, (a2 * (c.r - b.r) + b2 * (a.r - c.r) + c2 * (b.r - a.r)) / d, a);
                    }
                }
            }
            row = r0; col = c0; radius = Math.Sqrt(rad2);
        }

        /// <summary>Minimum distance between the pixel centres of two regions (0 if they overlap) and a closest pair.</summary>
        public double Distance(Region b, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            if (IsEmpty || b.IsEmpty) return 0;
            var x = Intersect(b);
            if (!x.IsEmpty) { r1 = r2 = x.Rows[0]; c1 = c2 = x.Cs[0]; return 0; }
            int b0 = b.Rows[0], bn = b.Rows[b.Rows.Length - 1] - b0 + 1;
            var start = new int[bn + 1];   // first run of each row of b
            for (int i = 0, r = 0; r <= bn; r++) { while (i < b.Rows.Length && b.Rows[i] - b0 < r) i++; start[r] = i; }
            long best = long.MaxValue;
            for (int s = 0; s < Rows.Length;)
            {
                int e = s, ra = Rows[s];
                while (e < Rows.Length && Rows[e] == ra) e++;
                for (long dy = 0; dy * dy < best && (ra - dy >= b0 || ra + dy < b0 + bn); dy++)
                    for (int sg = dy == 0 ? 1 : -1; sg <= 1; sg += 2)
                    {
                        long rb = ra + sg * dy - b0;
                        if (rb < 0 || rb >= bn) continue;
                        for (int k = s, j = start[rb]; k < e; k++)
                        {
                            while (j < start[rb + 1] && b.Ce[j] < Cs[k]) j++;
                            for (int m = Math.Max(start[rb], j - 1); m <= j && m < start[rb + 1]; m++)
                            {
                                int ca = b.Ce[m] < Cs[k] ? Cs[k] : b.Cs[m] > Ce[k] ? Ce[k] : Math.Max(Cs[k], b.Cs[m]);
                                int cb = b.Ce[m] < Cs[k] ? b.Ce[m] : b.Cs[m] > Ce[k] ? b.Cs[m] : ca;
                                long d = dy * dy + (long)(ca - cb) * (ca - cb);
                                if (d < best) { best = d; r1 = ra; c1 = ca; r2 = (int)(rb + b0); c2 = cb; }
                            }
                        }
                    }
                s = e;
            }
            return Math.Sqrt(best);
        }

        /// <summary>Outer border of the region along the pixel edges (corners at ±0.5), closed, clockwise on the screen.</summary>
        public Contour BorderContour()
        {
            int i0 = Rows[0], j0 = Cs[0], i = i0, j = j0, d = 0;   // corner (i, j) is the point (i - 0.5, j - 0.5)
            int[] di = { 0, 1, 0, -1 }, dj = { 1, 0, -1, 0 };       // E, S, W, N
            int[] pi = { -1, 0, 0, -1 }, pj = { 0, 0, -1, -1 };     // pixels around a corner: NE, SE, SW, NW
            var rs = new List<double> { i0 - 0.5 }; var cs = new List<double> { j0 - 0.5 };
            do
            {
                i += di[d]; j += dj[d];
                // the region stays on the right; the pixel ahead-left is taken first (8-neighbourhood)
                int nd = Contains(i + pi[d], j + pj[d]) ? (d + 3) % 4 : Contains(i + pi[(d + 1) % 4], j + pj[(d + 1) % 4]) ? d : (d + 1) % 4;
                if (nd != d) { rs.Add(i - 0.5); cs.Add(j - 0.5); }
                d = nd;
            } while (i != i0 || j != j0);
            return new Contour(rs.ToArray(), cs.ToArray());
        }

        /// <summary>Pixels on a polyline (rounded), with the interior of the closed polygon when fill is set.</summary>
        public static Region FromPolygon(double[] rows, double[] cols, bool fill)
        {
            var runs = new List<(int, int, int)>();
            int n = rows.Length;
            if (n == 1) runs.Add((Round(rows[0]), Round(cols[0]), Round(cols[0])));
            for (int k = 0; k + 1 < n; k++)
            {
                double dr = rows[k + 1] - rows[k], dc = cols[k + 1] - cols[k];
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dr), Math.Abs(dc))));
                for (int t = 0; t <= steps; t++) { int c = Round(cols[k] + dc * t / steps); runs.Add((Round(rows[k] + dr * t / steps), c, c)); }
            }
            if (fill && n > 2)
            {
                var xs = new List<double>();
                for (int y = (int)Math.Ceiling(rows.Min()), y2 = (int)Math.Floor(rows.Max()); y <= y2; y++)
                {
                    xs.Clear();
                    for (int k = 0; k < n; k++)
                    {
                        int l = (k + 1) % n;
                        if ((rows[k] <= y && y < rows[l]) || (rows[l] <= y && y < rows[k]))
                            xs.Add(cols[k] + (y - rows[k]) * (cols[l] - cols[k]) / (rows[l] - rows[k]));
                    }
                    xs.Sort();
                    for (int k = 0; k + 1 < xs.Count; k += 2) runs.Add((y, (int)Math.Ceiling(xs[k] - 1e-9), (int)Math.Floor(xs[k + 1] + 1e-9)));
                }
            }
            return FromRuns(runs);
        }
    }
}

// Stand-in for the HALCON image library: the pixel set of one region, kept as sorted runs.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    /// <summary>One region: runs (row, first column, last column), sorted by row then column, never touching.</summary>
    internal sealed partial class Region
    {
        public readonly int[] Rows, Cs, Ce;
        public static readonly Region Empty = new Region(new int[0], new int[0], new int[0]);

        public Region(int[] rows, int[] cs, int[] ce) { Rows = rows; Cs = cs; Ce = ce; }

        public int RunCount => Rows.Length;
        public bool IsEmpty => Rows.Length == 0;

        public long Area
        {
            get { long a = 0; for (int i = 0; i < Rows.Length; i++) a += Ce[i] - Cs[i] + 1; return a; }
        }

        /// <summary>Builds a region from runs in any order, overlapping or touching.</summary>
        public static Region FromRuns(List<(int r, int cs, int ce)> runs)
        {
            runs.Sort((a, b) => a.r != b.r ? a.r.CompareTo(b.r) : a.cs.CompareTo(b.cs));
            var rows = new List<int>(runs.Count); var cs = new List<int>(runs.Count); var ce = new List<int>(runs.Count);
            foreach (var run in runs)
            {
                if (run.ce < run.cs) continue;
                int n = rows.Count;
                if (n > 0 && rows[n - 1] == run.r && run.cs <= ce[n - 1] + 1)
                {
                    if (run.ce > ce[n - 1]) ce[n - 1] = run.ce;
                }
                else { rows.Add(run.r); cs.Add(run.cs); ce.Add(run.ce); }
            }
            return new Region(rows.ToArray(), cs.ToArray(), ce.ToArray());
        }

        public static Region Rect(int r1, int c1, int r2, int c2)
        {
            if (r2 < r1 || c2 < c1) return Empty;
            int n = r2 - r1 + 1;
            var rows = new int[n]; var cs = new int[n]; var ce = new int[n];
            for (int i = 0; i < n; i++) { rows[i] = r1 + i; cs[i] = c1; ce[i] = c2; }
            return new Region(rows, cs, ce);
        }

        /// <summary>Region of the set cells of a mask of w x h whose cell (0,0) is pixel (r0,c0).</summary>
        public static Region FromMask(bool[] mask, int w, int h, int r0, int c0)
        {
            var rows = new List<int>(); var cs = new List<int>(); var ce = new List<int>();
            for (int y = 0; y < h; y++)
            {
                int x = 0, o = y * w;
                while (x < w)
                {
                    if (!mask[o + x]) { x++; continue; }
                    int s = x;
                    while (x < w && mask[o + x]) x++;
                    rows.Add(r0 + y); cs.Add(c0 + s); ce.Add(c0 + x - 1);
                }
            }
            return new Region(rows.ToArray(), cs.ToArray(), ce.ToArray());
        }

        /// <summary>Inclusive bounding box; (0,0,-1,-1) for an empty region.</summary>
        public (int r1, int c1, int r2, int c2) BBox
        {
            get
            {
                if (IsEmpty) return (0, 0, -1, -1);
                int c1 = int.MaxValue, c2 = int.MinValue;
                for (int i = 0; i < Rows.Length; i++) { if (Cs[i] < c1) c1 = Cs[i]; if (Ce[i] > c2) c2 = Ce[i]; }
                return (Rows[0], c1, Rows[Rows.Length - 1], c2);
            }
        }

        public (double r, double c) Centroid
        {
            get
            {
                double a = 0, sr = 0, sc = 0;
                for (int i = 0; i < Rows.Length; i++)
                {
                    double n = Ce[i] - Cs[i] + 1;
                    a += n; sr += n * Rows[i]; sc += n * (Cs[i] + Ce[i]) / 2.0;
                }
                return a == 0 ? (0, 0) : (sr / a, sc / a);
            }
        }

        /// <summary>Mask of the bounding box, row-major; (r0,c0) is its top left pixel.</summary>
        public bool[] ToMask(out int r0, out int c0, out int w, out int h)
        {
            var b = BBox; r0 = b.r1; c0 = b.c1; w = b.c2 - b.c1 + 1; h = b.r2 - b.r1 + 1;
            var m = new bool[Math.Max(0, w * h)];
            for (int i = 0; i < Rows.Length; i++)
            {
                int o = (Rows[i] - r0) * w - c0;
                for (int c = Cs[i]; c <= Ce[i]; c++) m[o + c] = true;
            }
            return m;
        }

        public IEnumerable<(int r, int c)> Points()
        {
            for (int i = 0; i < Rows.Length; i++)
                for (int c = Cs[i]; c <= Ce[i]; c++) yield return (Rows[i], c);
        }

        public bool Contains(int r, int c)
        {
            int lo = 0, hi = Rows.Length - 1;
            while (lo <= hi)
            {
                int m = (lo + hi) >> 1;
                if (Rows[m] < r || (Rows[m] == r && Ce[m] < c)) lo = m + 1;
                else if (Rows[m] > r || Cs[m] > c) hi = m - 1;
                else return true;
            }
            return false;
        }

        public Region Translate(int dr, int dc)
        {
            if (dr == 0 && dc == 0) return this;
            int n = Rows.Length;
            var rows = new int[n]; var cs = new int[n]; var ce = new int[n];
            for (int i = 0; i < n; i++) { rows[i] = Rows[i] + dr; cs[i] = Cs[i] + dc; ce[i] = Ce[i] + dc; }
            return new Region(rows, cs, ce);
        }

        public Region Clip(int height, int width) => Intersect(Rect(0, 0, height - 1, width - 1));

        public Region Union(Region b) => Combine(this, b, 0);
        public Region Intersect(Region b) => Combine(this, b, 1);
        public Region Difference(Region b) => Combine(this, b, 2);

        // op 0: union, 1: intersection, 2: a minus b; row by row over the sorted runs
        static Region Combine(Region a, Region b, int op)
        {
            if (op == 0) { if (a.IsEmpty) return b; if (b.IsEmpty) return a; }
            if (op == 1 && (a.IsEmpty || b.IsEmpty)) return Empty;
            if (op == 2 && (a.IsEmpty || b.IsEmpty)) return a;
            var rows = new List<int>(); var cs = new List<int>(); var ce = new List<int>();
            int i = 0, j = 0;
            var seg = new List<(int s, int e)>();
            while (i < a.Rows.Length || j < b.Rows.Length)
            {
                int row = Math.Min(i < a.Rows.Length ? a.Rows[i] : int.MaxValue, j < b.Rows.Length ? b.Rows[j] : int.MaxValue);
                int i0 = i, j0 = j;
                while (i < a.Rows.Length && a.Rows[i] == row) i++;
                while (j < b.Rows.Length && b.Rows[j] == row) j++;
                seg.Clear();
                if (op == 0)
                {
                    int p = i0, q = j0;
                    while (p < i || q < j)
                    {
                        bool takeA = q >= j || (p < i && a.Cs[p] <= b.Cs[q]);
                        int s = takeA ? a.Cs[p] : b.Cs[q], e = takeA ? a.Ce[p++] : b.Ce[q++];
                        if (seg.Count > 0 && s <= seg[seg.Count - 1].e + 1)
                        { if (e > seg[seg.Count - 1].e) seg[seg.Count - 1] = (seg[seg.Count - 1].s, e); }
                        else seg.Add((s, e));
                    }
                }
                else if (op == 1)
                {
                    int p = i0, q = j0;
                    while (p < i && q < j)
                    {
                        int s = Math.Max(a.Cs[p], b.Cs[q]), e = Math.Min(a.Ce[p], b.Ce[q]);
                        if (s <= e) seg.Add((s, e));
                        if (a.Ce[p] < b.Ce[q]) p++; else q++;
                    }
                }
                else
                {
                    int q = j0;
                    for (int p = i0; p < i; p++)
                    {
                        int s = a.Cs[p], e = a.Ce[p];
                        while (q < j && b.Ce[q] < s) q++;
                        int k = q;
                        while (k < j && b.Cs[k] <= e && s <= e)
                        {
                            if (b.Cs[k] > s) seg.Add((s, b.Cs[k] - 1));
                            s = Math.Max(s, b.Ce[k] + 1);
                            k++;
                        }
                        if (s <= e) seg.Add((s, e));
                    }
                }
                foreach (var sg in seg) { rows.Add(row); cs.Add(sg.s); ce.Add(sg.e); }
            }
            return new Region(rows.ToArray(), cs.ToArray(), ce.ToArray());
        }
    }
}

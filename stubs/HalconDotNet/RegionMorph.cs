// Stand-in for the HALCON image library: region algorithms (connectivity, circle morphology, skeleton, transforms).
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    internal sealed partial class Region
    {
        /// <summary>Connected components (8- or 4-neighbourhood), ordered by their first run.</summary>
        public Region[] Components(bool eight = true)
        {
            int n = Rows.Length, d = eight ? 1 : 0;
            var parent = new int[n];
            for (int i = 0; i < n; i++) parent[i] = i;
            int Find(int x) { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; }
            for (int s = 0, ps = 0, pe = 0; s < n;)
            {
                int e = s;
                while (e < n && Rows[e] == Rows[s]) e++;
                if (pe > ps && Rows[ps] == Rows[s] - 1)
                    for (int k = s, j = ps; k < e; k++)
                    {
                        while (j < pe && Ce[j] < Cs[k] - d) j++;
                        for (int m = j; m < pe && Cs[m] <= Ce[k] + d; m++)
                        {
                            int a = Find(k), b = Find(m);   // the root is the smallest run index of a component
                            if (a < b) parent[b] = a; else parent[a] = b;
                        }
                    }
                ps = s; pe = e; s = e;
            }
            var id = new int[n]; var count = new List<int>();
            for (int i = 0; i < n; i++)
            {
                int r = Find(i);
                if (r == i) { id[i] = count.Count; count.Add(0); } else id[i] = id[r];
                count[id[i]]++;
            }
            var rows = new int[count.Count][]; var cs = new int[count.Count][]; var ce = new int[count.Count][];
            for (int c = 0; c < count.Count; c++) { rows[c] = new int[count[c]]; cs[c] = new int[count[c]]; ce[c] = new int[count[c]]; }
            var fill = new int[count.Count];
            for (int i = 0; i < n; i++) { int c = id[i], f = fill[c]++; rows[c][f] = Rows[i]; cs[c][f] = Cs[i]; ce[c][f] = Ce[i]; }
            var res = new Region[count.Count];
            for (int c = 0; c < res.Length; c++) res[c] = new Region(rows[c], cs[c], ce[c]);
            return res;
        }

        /// <summary>Half widths of the disc dr²+dc² &lt;= r², indexed by dr + R.</summary>
        static int[] Disc(double r)
        {
            int R = (int)Math.Floor(r + 1e-9);
            var w = new int[2 * R + 1];
            double r2 = r * r + 1e-9;
            for (int dy = -R; dy <= R; dy++)
            {
                int x = (int)Math.Sqrt(Math.Max(0, r2 - dy * dy));
                while ((x + 1) * (x + 1) + dy * dy <= r2) x++;
                while (x > 0 && x * x + dy * dy > r2) x--;
                w[dy + R] = x;
            }
            return w;
        }

        /// <summary>Runs moved by dr rows and widened by w columns on both sides (narrowed when w &lt; 0).</summary>
        Region ShiftWiden(int dr, int w)
        {
            var rows = new List<int>(Rows.Length); var cs = new List<int>(Rows.Length); var ce = new List<int>(Rows.Length);
            for (int i = 0; i < Rows.Length; i++)
            {
                int s = Cs[i] - w, e = Ce[i] + w, k = rows.Count, r = Rows[i] + dr;
                if (s > e) continue;
                if (k > 0 && rows[k - 1] == r && s <= ce[k - 1] + 1) { if (e > ce[k - 1]) ce[k - 1] = e; }
                else { rows.Add(r); cs.Add(s); ce.Add(e); }
            }
            return new Region(rows.ToArray(), cs.ToArray(), ce.ToArray());
        }

        public Region Dilate(double r)
        {
            var w = Disc(r); int R = w.Length / 2;
            var res = Empty;
            for (int dy = -R; dy <= R; dy++) res = res.Union(ShiftWiden(dy, w[dy + R]));
            return res;
        }

        public Region Erode(double r)
        {
            var w = Disc(r); int R = w.Length / 2;
            var res = ShiftWiden(0, -w[R]);
            for (int dy = 1; dy <= R && !res.IsEmpty; dy++)
                res = res.Intersect(ShiftWiden(-dy, -w[R + dy])).Intersect(ShiftWiden(dy, -w[R - dy]));
            return res;
        }

        /// <summary>Sequential topology-preserving thinning (8-connected object, 4-connected background); end points stay.</summary>
        public Region Skeleton()
        {
            if (IsEmpty) return Empty;
            var b = BBox; int w = b.c2 - b.c1 + 3, h = b.r2 - b.r1 + 3;
            var m = new byte[w * h];
            for (int i = 0; i < Rows.Length; i++)
                for (int c = Cs[i]; c <= Ce[i]; c++) m[(Rows[i] - b.r1 + 1) * w + c - b.c1 + 1] = 1;
            int[] nb = { -w, -w + 1, 1, w + 1, w, w - 1, -1, -w - 1 };   // N, NE, E, SE, S, SW, W, NW
            bool Simple(int p)
            {
                int cnt = 0, nc = 0;
                for (int k = 0; k < 8; k++) cnt += m[p + nb[k]];
                if (cnt < 2) return false;
                for (int k = 0; k < 8; k += 2)
                    if (m[p + nb[k]] == 0) nc += 1 - ((1 - m[p + nb[k + 1]]) & (1 - m[p + nb[(k + 2) & 7]]));
                return nc == 1;
            }
            var cand = new List<int>(); var stamp = new int[m.Length];
            for (int p = w; p < m.Length - w; p++)
                if (m[p] == 1) for (int k = 0; k < 8; k++) if (m[p + nb[k]] == 0) { cand.Add(p); break; }
            for (int round = 1; ; round++)
            {
                var added = new List<int>();
                for (int dir = 0; dir < 8; dir += 2)
                    foreach (int p in cand)
                        if (m[p] == 1 && m[p + nb[dir]] == 0 && Simple(p))
                        {
                            m[p] = 0;
                            foreach (int o in nb) if (m[p + o] == 1) added.Add(p + o);
                        }
                if (added.Count == 0) break;   // every deleted pixel has at least two object neighbours
                var next = new List<int>();
                cand.AddRange(added);
                foreach (int p in cand) if (m[p] == 1 && stamp[p] != round) { stamp[p] = round; next.Add(p); }
                cand = next;
            }
            var mask = new bool[m.Length];
            for (int p = 0; p < m.Length; p++) mask[p] = m[p] == 1;
            return FromMask(mask, w, h, b.r1 - 1, b.c1 - 1);
        }

        /// <summary>Nearest-neighbour affine transform: each target pixel takes the source pixel its centre maps back to.</summary>
        public Region Affine(HHomMat2D t)
        {
            if (IsEmpty) return this;
            if (t.A == 1 && t.B == 0 && t.D == 0 && t.E == 1)
                return Translate((int)Math.Floor(t.C + 0.5), (int)Math.Floor(t.F + 0.5));
            double det = t.A * t.E - t.B * t.D;
            if (Math.Abs(det) < 1e-12) throw new HOperatorException("AffineTransRegion: singular matrix");
            var src = ToMask(out int r0, out int c0, out int w, out int h);
            double rmin = double.MaxValue, rmax = double.MinValue, cmin = double.MaxValue, cmax = double.MinValue;
            foreach (var (r, c) in new[] { (r0 - 0.5, c0 - 0.5), (r0 - 0.5, c0 + w - 0.5), (r0 + h - 0.5, c0 - 0.5), (r0 + h - 0.5, c0 + w - 0.5) })
            {
                double tr = t.A * r + t.B * c + t.C, tc = t.D * r + t.E * c + t.F;
                rmin = Math.Min(rmin, tr); rmax = Math.Max(rmax, tr); cmin = Math.Min(cmin, tc); cmax = Math.Max(cmax, tc);
            }
            int R1 = (int)Math.Floor(rmin), R2 = (int)Math.Ceiling(rmax), C1 = (int)Math.Floor(cmin), C2 = (int)Math.Ceiling(cmax);
            int W = C2 - C1 + 1, H = R2 - R1 + 1;
            var dst = new bool[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                {
                    double dr = R1 + y - t.C, dc = C1 + x - t.F;
                    int sr = (int)Math.Floor((t.E * dr - t.B * dc) / det + 0.5) - r0, sc = (int)Math.Floor((-t.D * dr + t.A * dc) / det + 0.5) - c0;
                    dst[y * W + x] = sr >= 0 && sr < h && sc >= 0 && sc < w && src[sr * w + sc];
                }
            return FromMask(dst, W, H, R1, C1);
        }
    }
}

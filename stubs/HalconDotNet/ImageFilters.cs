// Stand-in for the HALCON image library: the neighbourhood kernels behind the filters (box sums, median, zoom).
using System;
using System.Threading.Tasks;

namespace HalconDotNet
{
    internal static class ImageFilters
    {
        /// <summary>Even or non-positive mask sizes grow to the next odd size.</summary>
        public static int Odd(int m) => Math.Max(1, m) | 1;

        /// <summary>Index i of a line of n pixels mirrored at both ends (the border pixel is not repeated).</summary>
        public static int Mirror(int i, int n)
        {
            if (n == 1) return 0;
            int p = 2 * (n - 1);
            i %= p; if (i < 0) i += p;
            return i < n ? i : p - i;
        }

        /// <summary>Sums (and sums of squares) over an mw x mh window (odd sizes) around every pixel of the matrix,
        /// mirrored at the border; emit(index, sum, squareSum) is called once per pixel, from several threads.</summary>
        public static void BoxSums(float[] src, int w, int h, int mw, int mh, bool squares, Action<int, double, double> emit)
        {
            int rw = mw / 2, rh = mh / 2;
            var hs = new double[w * h]; var hq = squares ? new double[w * h] : null;
            Parallel.For(0, h, y =>
            {
                int o = y * w; double s = 0, q = 0;
                for (int k = -rw; k <= rw; k++) { double v = src[o + Mirror(k, w)]; s += v; q += v * v; }
                for (int x = 0; x < w; x++)
                {
                    hs[o + x] = s; if (squares) hq[o + x] = q;
                    double a = src[o + Mirror(x + rw + 1, w)], b = src[o + Mirror(x - rw, w)];
                    s += a - b; q += a * a - b * b;
                }
            });
            const int chunk = 64;
            Parallel.For(0, (w + chunk - 1) / chunk, k =>
            {
                int x0 = k * chunk, n = Math.Min(w, x0 + chunk) - x0;
                var s = new double[n]; var q = new double[n];
                for (int d = -rh; d <= rh; d++)
                {
                    int o = Mirror(d, h) * w + x0;
                    for (int i = 0; i < n; i++) { s[i] += hs[o + i]; if (squares) q[i] += hq[o + i]; }
                }
                for (int y = 0; y < h; y++)
                {
                    int o = y * w + x0;
                    for (int i = 0; i < n; i++) emit(o + i, s[i], q[i]);
                    int a = Mirror(y + rh + 1, h) * w + x0, b = Mirror(y - rh, h) * w + x0;
                    for (int i = 0; i < n; i++) { s[i] += hs[a + i] - hs[b + i]; if (squares) q[i] += hq[a + i] - hq[b + i]; }
                }
            });
        }

        /// <summary>Median over an mw x mh window (odd sizes) of a byte plane, mirrored at the border: a sliding
        /// histogram per row whose median moves by the pixels entering and leaving.</summary>
        public static float[] Median(float[] src, int w, int h, int mw, int mh)
        {
            int rw = mw / 2, rh = mh / 2, half = mw * mh / 2;
            var dst = new float[w * h];
            Parallel.For(0, h, y =>
            {
                var rows = new int[mh];
                for (int k = 0; k < mh; k++) rows[k] = Mirror(y - rh + k, h) * w;
                var hist = new int[256];
                int m = 0, lt = 0;   // current median guess and the number of window pixels below it
                void Column(int x, int d)
                {
                    int c = Mirror(x, w);
                    foreach (int o in rows) { int v = (int)src[o + c]; hist[v] += d; if (v < m) lt += d; }
                }
                for (int x = -rw; x <= rw; x++) Column(x, 1);
                for (int x = 0; x < w; x++)
                {
                    while (lt > half) { m--; lt -= hist[m]; }
                    while (lt + hist[m] <= half) { lt += hist[m]; m++; }
                    dst[y * w + x] = m;
                    Column(x - rw, -1); Column(x + rw + 1, 1);
                }
            });
            return dst;
        }

        /// <summary>Taps resampling n source pixels to m: bilinear between pixel centres when enlarging,
        /// the area-weighted mean of the covered source pixels when shrinking.</summary>
        static (int[] i, double[] wt)[] Taps(int n, int m)
        {
            var t = new (int[], double[])[m];
            double scale = n / (double)m;
            for (int o = 0; o < m; o++)
            {
                if (m >= n)
                {
                    double x = Math.Clamp((o + 0.5) * scale - 0.5, 0, n - 1);
                    int i0 = (int)x; double f = x - i0;
                    t[o] = (new[] { i0, Math.Min(i0 + 1, n - 1) }, new[] { 1 - f, f });
                }
                else
                {
                    double a = o * scale, b = Math.Min(n, (o + 1) * scale);
                    int i0 = (int)a, i1 = Math.Min(n, (int)Math.Ceiling(b));
                    var idx = new int[i1 - i0]; var wt = new double[i1 - i0];
                    for (int i = i0; i < i1; i++) { idx[i - i0] = i; wt[i - i0] = (Math.Min(b, i + 1) - Math.Max(a, i)) / scale; }
                    t[o] = (idx, wt);
                }
            }
            return t;
        }

        /// <summary>Resamples a w x h plane to nw x nh, separably (rows first, then columns).</summary>
        public static double[] Zoom(float[] src, int w, int h, int nw, int nh)
        {
            var tx = Taps(w, nw); var ty = Taps(h, nh);
            var tmp = new double[h * nw]; var dst = new double[nh * nw];
            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < nw; x++)
                {
                    double s = 0; var (i, wt) = tx[x];
                    for (int k = 0; k < i.Length; k++) s += wt[k] * src[y * w + i[k]];
                    tmp[y * nw + x] = s;
                }
            });
            Parallel.For(0, nh, y =>
            {
                var (i, wt) = ty[y];
                for (int k = 0; k < i.Length; k++)
                    for (int x = 0; x < nw; x++) dst[y * nw + x] += wt[k] * tmp[i[k] * nw + x];
            });
            return dst;
        }
    }
}

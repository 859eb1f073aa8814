// Stand-in for the HALCON image library: Gaussian derivatives and line extraction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HImage
    {
        /// <summary>"gradient": magnitude of the Gaussian first derivatives, a real image; 0 outside the domain.</summary>
        public HImage DerivateGauss(double sigma, string component)
        {
            if (component != "gradient") throw new HOperatorException("DerivateGauss: unsupported component " + component);
            return new HImage(Imgs.Select(i => PerPixel(i, "real", p =>
            {
                var d = Gauss.Derivs(p, i.Width, i.Height, sigma, false);
                return k => (float)Math.Sqrt(d[0][k] * d[0][k] + d[1][k] * d[1][k]);
            })).ToArray());
        }

        /// <summary>Stretches [min,max] of the domain linearly to 0..255, a byte image.</summary>
        public HImage ScaleImageMax() => new HImage(Imgs.Select(i => PerPixel(i, "byte", p =>
        {
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var (r, c) in i.Domain.Points()) { float g = p[r * i.Width + c]; lo = Math.Min(lo, g); hi = Math.Max(hi, g); }
            double f = hi > lo ? 255.0 / (hi - lo) : 0;
            return k => (float)Math.Round((p[k] - lo) * f);
        })).ToArray());

        // A new image like i of the given type: each channel's value at pixel k inside the domain comes from make(plane)(k).
        static Img PerPixel(Img i, string type, Func<float[], Func<int, float>> make)
        {
            var o = new Img(i.Width, i.Height, i.Ch.Length, type) { Domain = i.Domain };
            for (int ch = 0; ch < i.Ch.Length; ch++)
            {
                var f = make(i.Ch[ch]);
                foreach (var (r, c) in i.Domain.Points()) o.Ch[ch][r * i.Width + c] = f(r * i.Width + c);
            }
            return o;
        }

        /// <summary>
        /// Steger line extraction on the first channel: in the domain, points where the Gaussian second derivative
        /// across the line (positive for "dark", negative for "light") is strongest and whose sub-pixel centre lies
        /// in the pixel. Lines start at points of strength >= high and are followed through points >= low into
        /// sub-pixel contours. Line widths and junction completion are not computed (the caller reads only points).
        /// </summary>
        public HXLDCont LinesGauss(double sigma, double low, double high, string lightDark, string extractWidth, string lineModel, string completeJunctions)
        {
            var img = First; int w = img.Width, h = img.Height, n = w * h;
            bool dark = lightDark == "dark";
            var d = Gauss.Derivs(img.Ch[0], w, h, sigma, true);
            var str = new float[n]; var nr = new float[n]; var nc = new float[n]; var t = new double[n];
            foreach (var (r, c) in img.Domain.Points())
            {
                int i = r * w + c;
                double a = d[2][i], b = d[3][i], e = d[4][i], m = (a + e) / 2, q = Math.Sqrt((a - e) * (a - e) / 4 + b * b);
                double l = dark ? m + q : m - q;
                if ((dark ? l : -l) <= 0) continue;
                // eigenvector of l, from whichever Hessian row gives the longer one
                double vr = b, vc = l - a;
                if (vr * vr + vc * vc < (l - e) * (l - e) + b * b) { vr = l - e; vc = b; }
                double len = Math.Sqrt(vr * vr + vc * vc);
                if (len == 0) { vr = 1; vc = 0; } else { vr /= len; vc /= len; }
                str[i] = (float)Math.Abs(l); nr[i] = (float)vr; nc[i] = (float)vc; t[i] = -(d[0][i] * vr + d[1][i] * vc) / l;
            }
            float S(int r, int c) => r >= 0 && r < h && c >= 0 && c < w ? str[r * w + c] : 0;
            // Line points: the line centre lies in the pixel, or within one pixel of it when the pixel is the strongest
            // across the line (a line of even width has its centre on a pixel border).
            var s = new float[n]; var pr = new double[n]; var pc = new double[n];
            var seeds = new List<int>();
            foreach (var (r, c) in img.Domain.Points())
            {
                int i = r * w + c, qr = (int)Math.Round(nr[i]), qc = (int)Math.Round(nc[i]);
                double tr = t[i] * nr[i], tc = t[i] * nc[i];
                if (str[i] == 0 || str[i] < low || !(Math.Max(Math.Abs(tr), Math.Abs(tc)) <= 0.5
                    || (Math.Abs(t[i]) <= 1 && str[i] >= S(r + qr, c + qc) && str[i] >= S(r - qr, c - qc)))) continue;
                s[i] = str[i]; pr[i] = r + tr; pc[i] = c + tc;
                if (s[i] >= high) seeds.Add(i);
            }
            seeds.Sort((x, y) => s[y].CompareTo(s[x]));
            var done = new bool[n];
            // Marks a point used, with its two neighbours across the line, so that a line two pixels wide gives one contour.
            void Mark(int i)
            {
                done[i] = true;
                int r = i / w, c = i % w, qr = (int)Math.Round(nr[i]), qc = (int)Math.Round(nc[i]);
                for (int k = -1; k <= 1; k += 2)
                    if (r + k * qr >= 0 && r + k * qr < h && c + k * qc >= 0 && c + k * qc < w) done[(r + k * qr) * w + c + k * qc] = true;
            }
            // Follows the line from point i along its tangent (sign picks the direction); returns the points added.
            List<int> Follow(int i, int sign)
            {
                var pts = new List<int>();
                double dr = -nc[i] * sign, dc = nr[i] * sign;
                while (true)
                {
                    int r = i / w, c = i % w, best = -1; double bestCost = double.MaxValue;
                    for (int a = -1; a <= 1; a++)
                        for (int b = -1; b <= 1; b++)
                        {
                            int rr = r + a, cc = c + b, j = rr * w + cc;
                            if ((a == 0 && b == 0) || (a * dr + b * dc) / Math.Sqrt(a * a + b * b) < 0.38 || rr < 0 || rr >= h || cc < 0 || cc >= w || done[j] || s[j] == 0) continue;
                            double cost = Math.Sqrt((pr[j] - pr[i]) * (pr[j] - pr[i]) + (pc[j] - pc[i]) * (pc[j] - pc[i])) + 1 - Math.Abs(nr[i] * nr[j] + nc[i] * nc[j]);
                            if (cost < bestCost) { bestCost = cost; best = j; }
                        }
                    if (best < 0) return pts;
                    double tr = -nc[best], tc = nr[best];
                    if (tr * dr + tc * dc < 0) { tr = -tr; tc = -tc; }
                    dr = tr; dc = tc; i = best; Mark(i); pts.Add(i);
                }
            }
            var conts = new List<Contour>();
            foreach (int seed in seeds)
            {
                if (done[seed]) continue;
                Mark(seed);
                var fwd = Follow(seed, 1); var line = Follow(seed, -1);
                line.Reverse(); line.Add(seed); line.AddRange(fwd);
                if (line.Count > 1) conts.Add(new Contour(line.Select(k => pr[k]).ToArray(), line.Select(k => pc[k]).ToArray()));
            }
            return new HXLDCont(conts.ToArray());
        }
    }

    /// <summary>Separable Gaussian derivative filters, mirrored at the image border.</summary>
    internal static class Gauss
    {
        /// <summary>Sampled kernel of the given derivative order (as correlation weights), radius ceil(4 sigma),
        /// scaled so that a constant, a ramp and a parabola x*x/2 give exactly 1.</summary>
        static double[] Kernel(double s, int order)
        {
            int n = Math.Max(1, (int)Math.Ceiling(4 * s));
            var k = new double[2 * n + 1];
            for (int x = -n; x <= n; x++) { double g = Math.Exp(-x * x / (2 * s * s)); k[x + n] = order == 0 ? g : order == 1 ? x * g : (x * x - s * s) * g; }
            if (order == 2) { double mean = k.Average(); for (int i = 0; i < k.Length; i++) k[i] -= mean; }
            double norm = 0;
            for (int x = -n; x <= n; x++) norm += k[x + n] * (order == 0 ? 1 : order == 1 ? x : x * x / 2.0);
            return k.Select(v => v / norm).ToArray();
        }

        static float[] Pass(float[] src, int w, int h, double[] k, bool alongRow)
        {
            int n = k.Length / 2, len = alongRow ? w : h;
            var dst = new float[src.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double a = 0; int p = alongRow ? x : y;
                    for (int j = -n; j <= n; j++)
                    {
                        int q = ImageFilters.Mirror(p + j, len);
                        a += k[j + n] * src[alongRow ? y * w + q : q * w + x];
                    }
                    dst[y * w + x] = (float)a;
                }
            return dst;
        }

        /// <summary>Derivatives of the smoothed plane: [d/drow, d/dcol] and, with second, [d2/drow2, d2/drowdcol, d2/dcol2].</summary>
        public static float[][] Derivs(float[] p, int w, int h, double s, bool second)
        {
            var k = new[] { Kernel(s, 0), Kernel(s, 1), Kernel(s, 2) };
            var c0 = Pass(p, w, h, k[0], true); var c1 = Pass(p, w, h, k[1], true);
            var first = new[] { Pass(c0, w, h, k[1], false), Pass(c1, w, h, k[0], false) };
            return second ? first.Concat(new[] { Pass(c0, w, h, k[2], false), Pass(c1, w, h, k[1], false), Pass(Pass(p, w, h, k[2], true), w, h, k[0], false) }).ToArray() : first;
        }
    }
}

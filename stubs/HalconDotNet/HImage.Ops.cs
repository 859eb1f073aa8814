// Stand-in for the HALCON image library: image creation, file formats, thresholds, filters and gray statistics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace HalconDotNet
{
    public partial class HImage
    {
        HImage Map(Func<Img, Img> f) => new HImage(Imgs.Select(f).ToArray());
        static float ToByte(double v) => v <= 0 ? 0 : v >= 255 ? 255 : (float)Math.Floor(v + 0.5);
        static float Store(Img a, double v) => a.IsByte ? ToByte(v) : (float)v;

        /// <summary>A new image of a's size with the given domain; f(index, planes) fills each domain pixel, zero elsewhere.</summary>
        static Img PerPixel(Img a, Region domain, int channels, Action<int, float[][]> f)
        {
            var r = new Img(a.Width, a.Height, channels, a.Type) { Domain = domain };
            Parallel.For(0, domain.RunCount, i =>
            {
                int o = domain.Rows[i] * a.Width;
                for (int c = domain.Cs[i]; c <= domain.Ce[i]; c++) f(o + c, r.Ch);
            });
            return r;
        }

        /// <summary>The full-matrix filter results kept inside a's domain (zero outside), with a's domain.</summary>
        static Img KeepDomain(Img a, float[][] full) =>
            a.FullDomain ? new Img(a.Width, a.Height, a.Type, full, a.Domain)
                         : PerPixel(a, a.Domain, full.Length, (i, o) => { for (int k = 0; k < full.Length; k++) o[k][i] = full[k][i]; });

        /// <summary>The domain pixels (by index into the planes) that pass the test, as one region.</summary>
        static Region Select(Img a, Func<int, bool> test)
        {
            var d = a.Domain;
            var segs = new List<(int s, int e)>[d.RunCount];
            Parallel.For(0, d.RunCount, i =>
            {
                int o = d.Rows[i] * a.Width, c = d.Cs[i], e = d.Ce[i];
                while (c <= e)
                {
                    if (!test(o + c)) { c++; continue; }
                    int s = c;
                    while (c <= e && test(o + c)) c++;
                    (segs[i] ??= new List<(int, int)>()).Add((s, c - 1));
                }
            });
            var rows = new List<int>(); var cs = new List<int>(); var ce = new List<int>();
            for (int i = 0; i < segs.Length; i++)
                if (segs[i] != null) foreach (var (s, e) in segs[i]) { rows.Add(d.Rows[i]); cs.Add(s); ce.Add(e); }
            return new Region(rows.ToArray(), cs.ToArray(), ce.ToArray());
        }

        static Img Crop(Img a, int r1, int c1, int r2, int c2)
        {
            if (r2 < r1 || c2 < c1) throw new HOperatorException("crop: empty rectangle");
            int w = c2 - c1 + 1, h = r2 - r1 + 1;
            var r = new Img(w, h, a.Ch.Length, a.Type);
            for (int k = 0; k < a.Ch.Length; k++)
                for (int y = 0; y < h; y++) Array.Copy(a.Ch[k], (r1 + y) * a.Width + c1, r.Ch[k], y * w, w);
            return r;
        }

        static Img Check3(Img a) => a.Ch.Length >= 3 ? a : throw new HOperatorException("image needs three channels");
        static HImage One(Img a, int ch) => new HImage(new Img(a.Width, a.Height, a.Type, new[] { a.Ch[ch] }, a.Domain));

        public HImage Clone() => Map(a => new Img(a.Width, a.Height, a.Type, a.Ch.Select(p => (float[])p.Clone()).ToArray(), a.Domain));

        /// <summary>
        /// Only "byte" is accepted and any other type throws, whereas HALCON's gen_image1 also
        /// builds other pixel types such as uint2 or real.
        /// </summary>
        public unsafe void GenImage1(string type, int width, int height, IntPtr pixelPointer)
        {
            if (type != "byte") throw new HOperatorException("GenImage1: unsupported type " + type);
            var img = new Img(width, height, 1);
            byte* p = (byte*)pixelPointer;
            var d = img.Ch[0];
            for (int i = 0; i < d.Length; i++) d[i] = p[i];
            items = new[] { img };
        }

        /// <summary>
        /// Only "byte" is accepted here, whereas HALCON's gen_image3 also takes the other pixel
        /// types.
        /// </summary>
        public unsafe void GenImage3(string type, int width, int height, IntPtr pixelPointerRed, IntPtr pixelPointerGreen, IntPtr pixelPointerBlue)
        {
            if (type != "byte") throw new HOperatorException("GenImage3: unsupported type " + type);
            var img = new Img(width, height, 3);
            var src = new[] { pixelPointerRed, pixelPointerGreen, pixelPointerBlue };
            for (int k = 0; k < 3; k++)
            {
                byte* p = (byte*)src[k];
                for (int i = 0; i < width * height; i++) img.Ch[k][i] = p[i];
            }
            items = new[] { img };
        }

        /// <summary>Packed "bgr"/"rgb" byte rows (no padding) into a 3-channel image whose channels are R, G, B.</summary>
        public unsafe void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight, int alignment, string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift)
        {
            // Only byte "bgr" and "rgb" are accepted, whereas HALCON also takes formats such as
            // "bgrx" or "rgbx".
            if (type != "byte" || (colorFormat != "bgr" && colorFormat != "rgb")) throw new HOperatorException("GenImageInterleaved: unsupported " + colorFormat + "/" + type);
            if (startRow < 0 || startColumn < 0 || startRow + imageHeight > originalHeight || startColumn + imageWidth > originalWidth)
                throw new HOperatorException("GenImageInterleaved: window outside the buffer");
            var img = new Img(imageWidth, imageHeight, 3);
            byte* p = (byte*)pixelPointer;
            // Rows are read as tightly packed, 3 * originalWidth bytes each, and alignment,
            // bitsPerChannel and bitShift are ignored; HALCON instead pads each row to the given
            // alignment.
            int r = colorFormat == "bgr" ? 2 : 0, stride = 3 * originalWidth;
            Parallel.For(0, imageHeight, y =>
            {
                byte* row = p + (long)(startRow + y) * stride + 3 * startColumn;
                for (int x = 0, o = y * imageWidth; x < imageWidth; x++, o++)
                {
                    img.Ch[0][o] = row[3 * x + r]; img.Ch[1][o] = row[3 * x + 1]; img.Ch[2][o] = row[3 * x + 2 - r];
                }
            });
            items = new[] { img };
        }

        public void GenImageConst(string type, int width, int height)
        {
            // Only "byte" and "real" are made here, whereas HALCON's gen_image_const also makes
            // types such as int2 or uint2.
            if (type != "byte" && type != "real") throw new HOperatorException("GenImageConst: unsupported type " + type);
            items = new[] { new Img(width, height, 1, type) };
        }

        public void ReadImage(string fileName) { items = new[] { ImageFile.Read(fileName) }; }
        public void WriteImage(string format, int fillColor, string fileName) => ImageFile.Write(First, format, fillColor, fileName);

        public IntPtr GetImagePointer1(out string type, out int width, out int height)
        {
            var a = First; type = a.Type; width = a.Width; height = a.Height;
            // The pointer addresses a pinned byte or float copy of channel 1, made on the first
            // call and kept with the image, so writing through it does not change the image; in
            // HALCON it addresses the image's own pixels.
            return a.Pointer(0);
        }

        public void GetImagePointer3(out IntPtr pointerRed, out IntPtr pointerGreen, out IntPtr pointerBlue, out string type, out int width, out int height)
        {
            var a = Check3(First); type = a.Type; width = a.Width; height = a.Height;
            pointerRed = a.Pointer(0); pointerGreen = a.Pointer(1); pointerBlue = a.Pointer(2);
        }

        /// <summary>The values at (row[i], column[i]); per point all channels in turn. Integers for byte images.</summary>
        public HTuple GetGrayval(HTuple row, HTuple column)
        {
            var a = First; long[] r = row.LArr, c = column.LArr;
            if (r.Length != c.Length) throw new HOperatorException("GetGrayval: row and column counts differ");
            var v = new double[r.Length * a.Ch.Length];
            for (int i = 0, n = 0; i < r.Length; i++)
            {
                if (r[i] < 0 || r[i] >= a.Height || c[i] < 0 || c[i] >= a.Width) throw new HOperatorException("GetGrayval: point outside the image");
                foreach (var p in a.Ch) v[n++] = p[r[i] * a.Width + c[i]];
            }
            return a.IsByte ? HTuple.Of(v.Select(x => (long)x)) : HTuple.Of(v);
        }

        /// <summary>Writes the values (one for all points, or one per point) into every channel; a copy of the planes is made.</summary>
        public void SetGrayval(HTuple row, HTuple column, HTuple grayval)
        {
            var a = First; long[] r = row.LArr, c = column.LArr; double[] g = grayval.DArr;
            if (r.Length != c.Length || (g.Length != 1 && g.Length != r.Length)) throw new HOperatorException("SetGrayval: tuple lengths differ");
            var ch = a.Ch.Select(p => (float[])p.Clone()).ToArray();
            for (int i = 0; i < r.Length; i++)
            {
                if (r[i] < 0 || r[i] >= a.Height || c[i] < 0 || c[i] >= a.Width) throw new HOperatorException("SetGrayval: point outside the image");
                foreach (var p in ch) p[r[i] * a.Width + c[i]] = Store(a, g[g.Length == 1 ? 0 : i]);
            }
            items = new[] { new Img(a.Width, a.Height, a.Type, ch, a.Domain) }.Concat(Imgs.Skip(1)).ToArray();
        }

        public HImage ReduceDomain(HRegion region)
        {
            var reg = region.Single;
            return Map(a => new Img(a.Width, a.Height, a.Type, a.Ch, reg.Intersect(a.Domain).Clip(a.Height, a.Width)));
        }

        public HImage CropDomain() => Map(a => { var b = a.Domain.BBox; return Crop(a, b.r1, b.c1, b.r2, b.c2); });

        public HImage CropRectangle1(int row1, int column1, int row2, int column2) =>
            Map(a => Crop(a, Math.Max(0, row1), Math.Max(0, column1), Math.Min(a.Height - 1, row2), Math.Min(a.Width - 1, column2)));

        public HImage Decompose3(out HImage image2, out HImage image3)
        {
            var a = Check3(First);
            image2 = One(a, 1); image3 = One(a, 2);
            return One(a, 0);
        }

        /// <summary>Only "hsv": H = hue * 255 / 360 (0 for gray pixels), S = (max - min) / max * 255, V = max.</summary>
        public HImage TransFromRgb(HImage imageGreen, HImage imageBlue, out HImage imageResult2, out HImage imageResult3, string colorSpace)
        {
            // Only "hsv" is handled here, whereas HALCON's trans_from_rgb also converts to other
            // color spaces.
            if (colorSpace != "hsv") throw new HOperatorException("TransFromRgb: unsupported color space " + colorSpace);
            var a = First; float[] R = a.Ch[0], G = imageGreen.First.Ch[0], B = imageBlue.First.Ch[0];
            var hsv = PerPixel(a, a.Domain, 3, (i, o) =>
            {
                double r = R[i], g = G[i], b = B[i], max = Math.Max(r, Math.Max(g, b)), d = max - Math.Min(r, Math.Min(g, b));
                double hue = d == 0 ? 0 : max == r ? 60 * (g - b) / d : max == g ? 60 * (b - r) / d + 120 : 60 * (r - g) / d + 240;
                if (hue < 0) hue += 360;
                o[0][i] = ToByte(hue * 255 / 360); o[1][i] = max == 0 ? 0 : ToByte(d / max * 255); o[2][i] = (float)max;
            });
            imageResult2 = One(hsv, 1); imageResult3 = One(hsv, 2);
            return One(hsv, 0);
        }

        static Img Gray(Img a, float[] R, float[] G, float[] B) =>
            PerPixel(a, a.Domain, 1, (i, o) => o[0][i] = Store(a, 0.299 * R[i] + 0.587 * G[i] + 0.114 * B[i]));

        public HImage Rgb3ToGray(HImage imageGreen, HImage imageBlue)
        {
            var a = First;
            return new HImage(Gray(a, a.Ch[0], imageGreen.First.Ch[0], imageBlue.First.Ch[0]));
        }

        public HImage Rgb1ToGray() => First.Ch.Length >= 3 ? new HImage(Gray(First, First.Ch[0], First.Ch[1], First.Ch[2])) : Clone();

        /// <summary>One region per image: the domain pixels of channel 1 with minGray &lt;= g &lt;= maxGray.</summary>
        public HRegion Threshold(double minGray, double maxGray) =>
            new HRegion(Imgs.Select(a => { var p = a.Ch[0]; return Select(a, i => p[i] >= minGray && p[i] <= maxGray); }).ToArray());

        /// <summary>Local mean m and deviation d over the mask (mirrored border) of channel 1; v = max(scale*d, abs)
        /// (min for a negative scale); "light": g &gt;= m+v, "dark": g &lt;= m-v, "not_equal": either side strictly.</summary>
        public HRegion VarThreshold(int maskWidth, int maskHeight, double stdDevScale, double absThreshold, string lightDark)
        {
            int mode = lightDark switch { "light" => 0, "dark" => 1, "not_equal" => 2, _ => throw new HOperatorException("VarThreshold: LightDark " + lightDark) };
            int mw = ImageFilters.Odd(maskWidth), mh = ImageFilters.Odd(maskHeight);
            return new HRegion(Imgs.Select(a =>
            {
                var p = a.Ch[0]; var hit = new bool[p.Length]; double n = mw * mh;
                ImageFilters.BoxSums(p, a.Width, a.Height, mw, mh, true, (i, s, q) =>
                {
                    double m = s / n, d = Math.Sqrt(Math.Max(0, q / n - m * m)), g = p[i];
                    double v = stdDevScale >= 0 ? Math.Max(stdDevScale * d, absThreshold) : Math.Min(stdDevScale * d, absThreshold);
                    hit[i] = mode == 0 ? g >= m + v : mode == 1 ? g <= m - v : g < m - v || g > m + v;
                });
                return Select(a, i => hit[i]);
            }).ToArray());
        }

        public HImage MeanImage(int maskWidth, int maskHeight)
        {
            int mw = ImageFilters.Odd(maskWidth), mh = ImageFilters.Odd(maskHeight);
            return Map(a => KeepDomain(a, a.Ch.Select(p =>
            {
                var o = new float[p.Length]; double n = mw * mh;
                ImageFilters.BoxSums(p, a.Width, a.Height, mw, mh, false, (i, s, q) => o[i] = Store(a, s / n));
                return o;
            }).ToArray()));
        }

        public HImage MedianRect(int maskWidth, int maskHeight)
        {
            int mw = ImageFilters.Odd(maskWidth), mh = ImageFilters.Odd(maskHeight);
            return Map(a => a.IsByte ? KeepDomain(a, a.Ch.Select(p => ImageFilters.Median(p, a.Width, a.Height, mw, mh)).ToArray())
                                     : throw new HOperatorException("MedianRect: only byte images"));
        }

        /// <summary>g1 * g2 * mult + add inside both domains (byte results rounded and clipped).</summary>
        public HImage MultImage(HImage image2, double mult, double add)
        {
            var a = First; var b = image2.First;
            if (a.Width != b.Width || a.Height != b.Height || a.Ch.Length != b.Ch.Length) throw new HOperatorException("MultImage: images differ in size");
            return new HImage(PerPixel(a, a.Domain.Intersect(b.Domain), a.Ch.Length, (i, o) =>
            {
                for (int k = 0; k < o.Length; k++) o[k][i] = Store(a, (double)a.Ch[k][i] * b.Ch[k][i] * mult + add);
            }));
        }

        /// <summary>A copy with the region's pixels (clipped to the matrix) set to grayval in every channel; only "fill".</summary>
        public HImage PaintRegion(HRegion region, double grayval, string type)
        {
            // Only "fill" is accepted here, whereas HALCON also paints the region's outline with
            // "margin".
            if (type != "fill") throw new HOperatorException("PaintRegion: unsupported type " + type);
            var reg = region.Single;
            return Map(a =>
            {
                var ch = a.Ch.Select(p => (float[])p.Clone()).ToArray();
                var r = reg.Clip(a.Height, a.Width); float v = Store(a, grayval);
                foreach (var p in ch)
                    for (int i = 0; i < r.RunCount; i++) Array.Fill(p, v, r.Rows[i] * a.Width + r.Cs[i], r.Ce[i] - r.Cs[i] + 1);
                return new Img(a.Width, a.Height, a.Type, ch, a.Domain);
            });
        }

        /// <summary>Bilinear resampling, averaging the covered pixels when shrinking; the result has full domain.</summary>
        public HImage ZoomImageSize(int width, int height, string interpolation)
        {
            if (width < 1 || height < 1) throw new HOperatorException("ZoomImageSize: bad size");
            // interpolation is ignored and the result is always bilinear with averaging, whereas
            // HALCON chooses the method from that argument.
            return Map(a => new Img(width, height, a.Type, a.Ch.Select(p =>
                ImageFilters.Zoom(p, a.Width, a.Height, width, height).Select(v => Store(a, v)).ToArray()).ToArray(), Region.Rect(0, 0, height - 1, width - 1)));
        }

        /// <summary>Mean and population deviation of channel 1 over region ∩ domain (0, 0 when empty).</summary>
        public double Intensity(HRegion regions, out double deviation) => regions.Intensity(this, out deviation);

        /// <summary>Minimum and maximum of channel 1 over region ∩ domain after dropping percent % of the pixels at each end.</summary>
        public void MinMaxGray(HRegion regions, double percent, out double min, out double max, out double range)
        {
            var g = HRegion.Gray(regions.Single, this, percent);
            min = g[2]; max = g[3]; range = max - min;
        }
    }
}

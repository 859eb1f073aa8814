// Stand-in for the HALCON image library: reading and writing image files (TIFF, BMP, PNG, JPEG) through ImageSharp.
using System;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.PixelFormats;

namespace HalconDotNet
{
    internal static class ImageFile
    {
        static readonly string[] Extensions = { ".tif", ".tiff", ".bmp", ".png", ".jpg", ".jpeg" };

        /// <summary>A byte image with full domain: one channel for a gray file, three (R, G, B) for a colour one.
        /// A name that does not exist is tried with the usual extensions appended.</summary>
        public static Img Read(string file)
        {
            if (!File.Exists(file)) file = Extensions.Select(e => file + e).FirstOrDefault(File.Exists)
                    ?? throw new HOperatorException("read_image: file not found: " + file);
            try
            {
                var info = Image.Identify(file) ?? throw new HOperatorException("read_image: unknown format: " + file);
                using var im = Image.Load<Rgb24>(file);
                int w = im.Width, h = im.Height;
                var px = new Rgb24[w * h];
                im.CopyPixelDataTo(px);
                bool gray = info.PixelType.BitsPerPixel <= 16 && px.All(p => p.R == p.G && p.G == p.B);
                var img = new Img(w, h, gray ? 1 : 3);
                for (int i = 0; i < px.Length; i++)
                {
                    img.Ch[0][i] = px[i].R;
                    if (!gray) { img.Ch[1][i] = px[i].G; img.Ch[2][i] = px[i].B; }
                }
                return img;
            }
            catch (Exception e) when (e is not HOperatorException) { throw new HOperatorException("read_image: " + e.Message); }
        }

        /// <summary>Writes the image as 8-bit gray (one channel) or 24-bit RGB; pixels outside the domain get fillColor.
        /// The format's extension is appended when the name does not already end with one of its extensions.</summary>
        public static void Write(Img img, string format, int fillColor, string file)
        {
            var parts = format.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string fmt = parts.Length > 0 ? parts[0] : "";
            string[] ext = fmt switch
            {
                "bmp" => new[] { ".bmp" },
                "jpg" or "jpeg" => new[] { ".jpg", ".jpeg" },
                "tif" or "tiff" => new[] { ".tif", ".tiff" },
                "png" => new[] { ".png" },
                _ => throw new HOperatorException("write_image: unsupported format " + format),
            };
            if (!ext.Contains(Path.GetExtension(file).ToLowerInvariant())) file += ext[0];
            bool gray = img.Ch.Length < 3;
            int w = img.Width, h = img.Height, nc = gray ? 1 : 3;
            var buf = new byte[w * h * nc];
            if (!img.FullDomain) Array.Fill(buf, (byte)Math.Clamp(fillColor, 0, 255));
            var d = img.Domain;
            for (int r = 0; r < d.RunCount; r++)
                for (int c = d.Cs[r]; c <= d.Ce[r]; c++)
                {
                    int i = d.Rows[r] * w + c;
                    for (int k = 0; k < nc; k++) buf[i * nc + k] = (byte)Math.Clamp(Math.Round(img.Ch[k][i]), 0, 255);
                }
            IImageEncoder enc = fmt switch
            {
                "bmp" => new BmpEncoder { BitsPerPixel = gray ? BmpBitsPerPixel.Pixel8 : BmpBitsPerPixel.Pixel24 },
                "png" => new PngEncoder { ColorType = gray ? PngColorType.Grayscale : PngColorType.Rgb, BitDepth = PngBitDepth.Bit8 },
                "tif" or "tiff" => new TiffEncoder { BitsPerPixel = gray ? TiffBitsPerPixel.Bit8 : TiffBitsPerPixel.Bit24 },
                _ => new JpegEncoder
                {
                    ColorType = gray ? JpegColorType.Luminance : JpegColorType.YCbCrRatio420,
                    Quality = parts.Length > 1 && int.TryParse(parts[1], out int q) ? Math.Clamp(q, 1, 100) : 75,
                },
            };
            try
            {
                using Image im = gray ? Image.LoadPixelData<L8>(buf, w, h) : Image.LoadPixelData<Rgb24>(buf, w, h);
                im.Save(file, enc);
            }
            catch (Exception e) { throw new HOperatorException("write_image: " + e.Message); }
        }
    }
}

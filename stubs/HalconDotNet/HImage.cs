// Stand-in for the HALCON image library: HImage, a tuple of images (channels of float planes and a domain).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>One image: equally sized channels, row-major, and the domain the operators work in.</summary>
    internal sealed class Img
    {
        public int Width, Height;
        public string Type = "byte";   // "byte" or "real"
        public float[][] Ch;
        public Region Domain;
        public Img(int width, int height, int channels, string type = "byte")
        {
            Width = width; Height = height; Type = type;
            Ch = new float[channels][];
            for (int i = 0; i < channels; i++) Ch[i] = new float[width * height];
            Domain = Region.Rect(0, 0, height - 1, width - 1);
        }
        // Operators never write into the planes of an existing image (they build new ones), so images may share planes.
        public Img(int width, int height, string type, float[][] ch, Region domain) { Width = width; Height = height; Type = type; Ch = ch; Domain = domain; }

        public bool IsByte => Type == "byte";
        public bool FullDomain => Domain.Area == (long)Width * Height;

        Array[] pinned;   // pinned copies of the planes handed out as pointers; they live as long as this image
        public IntPtr Pointer(int c)
        {
            lock (this)
            {
                pinned ??= new Array[Ch.Length];
                if (pinned[c] == null)
                {
                    var p = Ch[c];
                    if (IsByte) { var b = GC.AllocateUninitializedArray<byte>(p.Length, true); for (int i = 0; i < p.Length; i++) b[i] = (byte)p[i]; pinned[c] = b; }
                    else { var f = GC.AllocateUninitializedArray<float>(p.Length, true); Array.Copy(p, f, p.Length); pinned[c] = f; }
                }
                return System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(pinned[c], 0);
            }
        }
    }

    public partial class HImage : HObject
    {
        public HImage() { }
        internal HImage(params Img[] imgs) { items = imgs; }
        internal Img[] Imgs => (Img[])Items;
        internal Img First => Imgs.Length > 0 ? Imgs[0] : throw new HOperatorException("empty image tuple");
        internal override object[] NewArray(int n) => new Img[n];



        public void GetImageSize(out int width, out int height) { var i = First; width = i.Width; height = i.Height; }
        public HTuple CountChannels() => new HTuple(First.Ch.Length);
        public HRegion GetDomain() => new HRegion(Imgs.Select(i => i.Domain).ToArray());




    }
}

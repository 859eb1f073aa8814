// Stand-in for the HALCON image library: image creation, file formats, thresholds, filters and gray statistics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HImage
    {
        public new HImage Clone() { throw new NotImplementedException("Clone: issue 9"); }
        public void GenImage1(string type, int width, int height, IntPtr pixelPointer) { throw new NotImplementedException("GenImage1: issue 3"); }
        public void GenImage3(string type, int width, int height, IntPtr pixelPointerRed, IntPtr pixelPointerGreen, IntPtr pixelPointerBlue) { throw new NotImplementedException("GenImage3: not on a job's path"); }
        public void GenImageInterleaved(IntPtr pixelPointer, string colorFormat, int originalWidth, int originalHeight, int alignment, string type, int imageWidth, int imageHeight, int startRow, int startColumn, int bitsPerChannel, int bitShift) { throw new NotImplementedException("GenImageInterleaved: issue 4"); }
        public void GenImageConst(string type, int width, int height) { throw new NotImplementedException("GenImageConst: issue 9"); }
        public void ReadImage(string fileName) { throw new NotImplementedException("ReadImage: issue 3"); }
        public void WriteImage(string format, int fillColor, string fileName) { throw new NotImplementedException("WriteImage: issue 9"); }
        public IntPtr GetImagePointer1(out string type, out int width, out int height) { throw new NotImplementedException("GetImagePointer1: issue 6"); }
        public void GetImagePointer3(out IntPtr pointerRed, out IntPtr pointerGreen, out IntPtr pointerBlue, out string type, out int width, out int height) { throw new NotImplementedException("GetImagePointer3: issue 6"); }
        public HTuple GetGrayval(HTuple row, HTuple column) { throw new NotImplementedException("GetGrayval: issue 4"); }
        public void SetGrayval(HTuple row, HTuple column, HTuple grayval) { throw new NotImplementedException("SetGrayval: issue 9"); }
        public HImage ReduceDomain(HRegion region) { throw new NotImplementedException("ReduceDomain: issue 3"); }
        public HImage CropDomain() { throw new NotImplementedException("CropDomain: issue 8"); }
        public HImage CropRectangle1(int row1, int column1, int row2, int column2) { throw new NotImplementedException("CropRectangle1: issue 3"); }
        public HImage Decompose3(out HImage image2, out HImage image3) { throw new NotImplementedException("Decompose3: issue 4"); }
        public HImage TransFromRgb(HImage imageGreen, HImage imageBlue, out HImage imageResult2, out HImage imageResult3, string colorSpace) { throw new NotImplementedException("TransFromRgb: issue 4"); }
        public HImage Rgb3ToGray(HImage imageGreen, HImage imageBlue) { throw new NotImplementedException("Rgb3ToGray: issue 4"); }
        public HImage Rgb1ToGray() { throw new NotImplementedException("Rgb1ToGray: issue 9"); }
        public HRegion Threshold(double minGray, double maxGray) { throw new NotImplementedException("Threshold: issue 3"); }
        public HRegion VarThreshold(int maskWidth, int maskHeight, double stdDevScale, double absThreshold, string lightDark) { throw new NotImplementedException("VarThreshold: issue 3"); }
        public HImage MeanImage(int maskWidth, int maskHeight) { throw new NotImplementedException("MeanImage: issue 4"); }
        public HImage MedianRect(int maskWidth, int maskHeight) { throw new NotImplementedException("MedianRect: issue 9"); }
        public HImage MultImage(HImage image2, double mult, double add) { throw new NotImplementedException("MultImage: issue 9"); }
        public HImage PaintRegion(HRegion region, double grayval, string type) { throw new NotImplementedException("PaintRegion: issue 7"); }
        public HImage ZoomImageSize(int width, int height, string interpolation) { throw new NotImplementedException("ZoomImageSize: issue 9"); }
        public double Intensity(HRegion regions, out double deviation) { throw new NotImplementedException("Intensity: issue 7"); }
        public void MinMaxGray(HRegion regions, double percent, out double min, out double max, out double range) { throw new NotImplementedException("MinMaxGray: issue 9"); }
    }
}

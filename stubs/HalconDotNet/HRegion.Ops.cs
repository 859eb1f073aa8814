// Stand-in for the HALCON image library: region operators (morphology, connectivity, shape features, contours).
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion
    {
        public void ReadRegion(string fileName) { throw new NotImplementedException("ReadRegion: issue 4"); }
        public void GenRectangle2(double row, double column, double phi, double length1, double length2) { throw new NotImplementedException("GenRectangle2: issue 8"); }
        public void GenRegionPoints(HTuple rows, HTuple columns) { throw new NotImplementedException("GenRegionPoints: issue 7"); }
        public HRegion Connection() { throw new NotImplementedException("Connection: issue 3"); }
        public HRegion ClosingCircle(double radius) { throw new NotImplementedException("ClosingCircle: issue 3"); }
        public HRegion OpeningCircle(double radius) { throw new NotImplementedException("OpeningCircle: issue 3"); }
        public HRegion ErosionCircle(double radius) { throw new NotImplementedException("ErosionCircle: issue 3"); }
        public HRegion Skeleton() { throw new NotImplementedException("Skeleton: issue 3"); }
        public HRegion AffineTransRegion(HHomMat2D homMat2D, string interpolate) { throw new NotImplementedException("AffineTransRegion: issue 3"); }
        public HRegion SelectShape(string features, string operation, double min, double max) { throw new NotImplementedException("SelectShape: issue 3"); }
        public HRegion SelectShapeStd(string shape, double percent) { throw new NotImplementedException("SelectShapeStd: issue 3"); }
        public HTuple RegionFeatures(HTuple features) { throw new NotImplementedException("RegionFeatures: issue 3"); }
        public double RegionFeatures(string features) { throw new NotImplementedException("RegionFeatures: issue 3"); }
        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2) { throw new NotImplementedException("SmallestRectangle2: issue 3"); }
        public void SmallestCircle(out HTuple row, out HTuple column, out HTuple radius) { throw new NotImplementedException("SmallestCircle: issue 4"); }
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2) { throw new NotImplementedException("DistanceRrMin: issue 3"); }
        public HXLDCont GenContourRegionXld(string mode) { throw new NotImplementedException("GenContourRegionXld: issue 3"); }
        public HTuple Intensity(HImage image, out HTuple deviation) { throw new NotImplementedException("Intensity: issue 3"); }
        public double Intensity(HImage image, out double deviation) { throw new NotImplementedException("Intensity: issue 3"); }
        public void MinMaxGray(HImage image, HTuple percent, out HTuple min, out HTuple max, out HTuple range) { throw new NotImplementedException("MinMaxGray: issue 3"); }
    }
}

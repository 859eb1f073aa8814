// Stand-in for the HALCON image library: contours turned into regions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HXLDCont
    {
        /// <summary>"margin": the pixels on each contour's polyline; "filled": the contour closed into a polygon and filled, its margin included.</summary>
        public HRegion GenRegionContourXld(string mode)
        {
            if (mode != "margin" && mode != "filled") throw new HOperatorException("GenRegionContourXld: unsupported mode " + mode);
            return new HRegion(Conts.Select(c => Region.FromPolygon(c.Rows, c.Cols, mode == "filled")).ToArray());
        }
    }
}

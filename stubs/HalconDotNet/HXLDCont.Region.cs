// Stand-in for the HALCON image library: contours turned into regions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HXLDCont
    {
        public HRegion GenRegionContourXld(string mode) { throw new NotImplementedException("GenRegionContourXld: issue 3"); }
    }
}

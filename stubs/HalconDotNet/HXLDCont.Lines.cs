// Stand-in for the HALCON image library: joining and selecting line contours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HXLDCont
    {
        public HXLDCont UnionCollinearContoursXld(double maxDistAbs, double maxDistRel, double maxShift, double maxAngle, string mode) { throw new NotImplementedException("UnionCollinearContoursXld: issue 7"); }
        public HXLDCont SelectContoursXld(string feature, double min1, double max1, double min2, double max2) { throw new NotImplementedException("SelectContoursXld: issue 7"); }
    }
}

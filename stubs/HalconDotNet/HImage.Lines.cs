// Stand-in for the HALCON image library: Gaussian derivatives and line extraction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HImage
    {
        public HImage DerivateGauss(double sigma, string component) { throw new NotImplementedException("DerivateGauss: issue 7"); }
        public HImage ScaleImageMax() { throw new NotImplementedException("ScaleImageMax: issue 7"); }
        public HXLDCont LinesGauss(double sigma, double low, double high, string lightDark, string extractWidth, string lineModel, string completeJunctions) { throw new NotImplementedException("LinesGauss: issue 7"); }
    }
}

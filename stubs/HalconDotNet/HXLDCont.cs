// Stand-in for the HALCON image library: XLD contours (sub-pixel polylines).
using System;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>One contour: its points in row and column.</summary>
    internal sealed class Contour
    {
        public double[] Rows, Cols;
        public Contour(double[] rows, double[] cols) { Rows = rows; Cols = cols; }
    }

    public class HXLD : HObject { }

    public partial class HXLDCont : HXLD
    {
        public HXLDCont() { }
        internal HXLDCont(params Contour[] contours) { items = contours; }
        internal Contour[] Conts => (Contour[])Items;
        internal override object[] NewArray(int n) => new Contour[n];

        public HXLDCont SelectObj(int index)
        {
            var c = Conts;
            if (index < 1 || index > c.Length) throw new HOperatorException("SelectObj: index out of range");
            return new HXLDCont(c[index - 1]);
        }
        public void GetContourXld(out HTuple row, out HTuple col)
        {
            var c = Conts[0];
            row = HTuple.Of(c.Rows); col = HTuple.Of(c.Cols);
        }
    }
}

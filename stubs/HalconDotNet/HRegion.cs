// Stand-in for the HALCON image library: HRegion, a tuple of regions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion : HObject
    {
        public HRegion() { }
        internal HRegion(params Region[] regions) { items = regions; }
        internal Region[] Regs => (Region[])Items;
        internal override object[] NewArray(int n) => new Region[n];
        /// <summary>The single region of a one-object tuple, or the union of a larger one.</summary>
        internal Region Single { get { var r = Regs; return r.Length == 1 ? r[0] : r.Aggregate(Region.Empty, (a, b) => a.Union(b)); } }

        HRegion Map(Func<Region, Region> f) => new HRegion(Regs.Select(f).ToArray());

        public HRegion Clone() => new HRegion((Region[])Regs.Clone());
        public HRegion SelectObj(int index)
        {
            var r = Regs;
            if (index < 1 || index > r.Length) throw new HOperatorException("SelectObj: index out of range");
            return new HRegion(r[index - 1]);
        }
        public HRegion SelectObj(HTuple index) => new HRegion(index.LArr.Select(i => SelectObj((int)i).Regs[0]).ToArray());
        public HRegion ConcatObj(HRegion objects2) => new HRegion(Regs.Concat(objects2.Regs).ToArray());

        public void GenEmptyRegion() { items = new[] { Region.Empty }; }
        public void GenRectangle1(double row1, double column1, double row2, double column2)
        {
            items = new[] { Region.Rect((int)Math.Round(row1), (int)Math.Round(column1), (int)Math.Round(row2), (int)Math.Round(column2)) };
        }

        public HRegion Union1() => new HRegion(Regs.Aggregate(Region.Empty, (a, b) => a.Union(b)));
        public HRegion Union2(HRegion region2) { var b = region2.Single; return Map(a => a.Union(b)); }
        public HRegion Intersection(HRegion region2) { var b = region2.Single; return Map(a => a.Intersect(b)); }
        public HRegion Difference(HRegion sub) { var b = sub.Single; return Map(a => a.Difference(b)); }


        public HTuple Area => HTuple.Of(Regs.Select(r => r.Area));
        public HTuple AreaCenter(out HTuple row, out HTuple column)
        {
            var r = Regs;
            row = HTuple.Of(r.Select(x => x.Centroid.r));
            column = HTuple.Of(r.Select(x => x.Centroid.c));
            return HTuple.Of(r.Select(x => x.Area));
        }
        public void SmallestRectangle1(out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            var b = Regs.Select(x => x.BBox).ToArray();
            row1 = HTuple.Of(b.Select(x => (long)x.r1)); column1 = HTuple.Of(b.Select(x => (long)x.c1));
            row2 = HTuple.Of(b.Select(x => (long)x.r2)); column2 = HTuple.Of(b.Select(x => (long)x.c2));
        }
        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2)
        {
            var b = Single.BBox; row1 = b.r1; column1 = b.c1; row2 = b.r2; column2 = b.c2;
        }
        public void GetRegionPoints(out HTuple rows, out HTuple columns)
        {
            var p = Single.Points().ToArray();
            rows = HTuple.Of(p.Select(x => (long)x.r)); columns = HTuple.Of(p.Select(x => (long)x.c));
        }

    }
}

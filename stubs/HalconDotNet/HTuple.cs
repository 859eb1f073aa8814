// Stand-in for the HALCON image library: HTuple, a tuple of integer, real and string values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple : IDisposable
    {
        // values are long, double or string; replaced whole, so a concurrent reader never sees a half-built list
        List<object> v = new List<object>();

        public HTuple() { }
        public HTuple(int i) { v.Add((long)i); }
        public HTuple(double d) { v.Add(d); }
        public HTuple(string s) { v.Add(s); }
        internal HTuple(IEnumerable<object> values) { v = values.ToList(); }
        internal static HTuple Of(IEnumerable<long> values) => new HTuple(values.Select(x => (object)x));
        internal static HTuple Of(IEnumerable<double> values) => new HTuple(values.Select(x => (object)x));

        internal List<object> Values => v;

        /// <summary>Empties the tuple; it stays usable.</summary>
        public void Dispose() { v = new List<object>(); }

        public HTupleElements this[int index]
        {
            get { return new HTupleElements(v[index]); }
            set
            {
                var list = v;
                if (index == list.Count) list.Add(value.Value);
                else if (index < list.Count) list[index] = value.Value;
                else { while (list.Count < index) list.Add(0L); list.Add(value.Value); }
            }
        }

        public int Length => v.Count;
        public double D => ToDouble(First());
        public double[] DArr => v.Select(ToDouble).ToArray();
        public long[] LArr => v.Select(x => x is double d ? (long)d : Convert.ToInt64(x)).ToArray();

        object First()
        {
            var list = v;
            if (list.Count == 0) throw new HTupleAccessException("empty tuple");
            return list[0];
        }

        internal static double ToDouble(object o) => o is string s ? double.Parse(s, System.Globalization.CultureInfo.InvariantCulture) : Convert.ToDouble(o);

        public HTuple TupleConcat(HTuple t2) => new HTuple(v.Concat(t2.v));
        public HTuple TupleLength() => new HTuple(v.Count);
        public HTuple TupleDeg() => Of(v.Select(x => ToDouble(x) * 180.0 / Math.PI));
        public HTuple TupleMax()
        {
            if (v.Count == 0) return new HTuple();
            object best = v[0];
            foreach (var x in v) if (ToDouble(x) > ToDouble(best)) best = x;
            return new HTuple(new[] { best });
        }
        public HTuple TupleSum()
        {
            if (v.Count == 0) return new HTuple(0);
            if (v.All(x => x is long)) return new HTuple(new object[] { v.Sum(x => (long)x) });
            return new HTuple(v.Sum(ToDouble));
        }
        public HTuple TupleDiv(HTuple q2) => Elementwise(this, q2, (a, b) => a / b, (a, b) => a / b);

        static HTuple Elementwise(HTuple t1, HTuple t2, Func<long, long, long> li, Func<double, double, double> dd)
        {
            var a = t1.v; var b = t2.v;
            if (a.Count == 0 || b.Count == 0) return new HTuple();
            int n = Math.Max(a.Count, b.Count);
            if (a.Count != n && a.Count != 1 || b.Count != n && b.Count != 1) throw new HTupleAccessException("tuple lengths differ");
            var r = new List<object>(n);
            for (int i = 0; i < n; i++)
            {
                object x = a[a.Count == 1 ? 0 : i], y = b[b.Count == 1 ? 0 : i];
                if (x is long lx && y is long ly) r.Add(li(lx, ly));
                else r.Add(dd(ToDouble(x), ToDouble(y)));
            }
            return new HTuple(r);
        }

        public static HTuple operator *(HTuple t1, HTuple t2) => Elementwise(t1, t2, (a, b) => a * b, (a, b) => a * b);
        public static HTuple operator /(HTuple t1, HTuple t2) => Elementwise(t1, t2, (a, b) => a / b, (a, b) => a / b);
        public static bool operator >(HTuple t1, HTuple t2) => ToDouble(t1.First()) > ToDouble(t2.First());
        public static bool operator <(HTuple t1, HTuple t2) => ToDouble(t1.First()) < ToDouble(t2.First());

        public static implicit operator HTuple(int i) => new HTuple(i);
        public static implicit operator HTuple(double d) => new HTuple(d);
        /// <summary>Element 0 as an integer; a real value is truncated.</summary>
        public static implicit operator int(HTuple t) { var o = t.First(); return o is double d ? (int)d : Convert.ToInt32(o); }
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator string(HTuple t) => Convert.ToString(t.First(), System.Globalization.CultureInfo.InvariantCulture);
        public static implicit operator IntPtr(HTuple t) => new IntPtr(Convert.ToInt64(t.First()));

        public override string ToString() => string.Join(",", v);
    }

    /// <summary>One element of an HTuple.</summary>
    public class HTupleElements
    {
        internal readonly object Value;
        internal HTupleElements(object value) { Value = value; }

        public double D => HTuple.ToDouble(Value);

        public static HTuple operator +(HTupleElements e1, HTupleElements e2)
        {
            if (e1.Value is long a && e2.Value is long b) return new HTuple(new object[] { a + b });
            return new HTuple(e1.D + e2.D);
        }
        public static implicit operator double(HTupleElements e) => e.D;
        public static implicit operator HTupleElements(double d) => new HTupleElements(d);
        public static implicit operator HTupleElements(string s) => new HTupleElements(s);
    }

    public class HTupleAccessException : Exception
    {
        public HTupleAccessException(string message) : base(message) { }
    }

    /// <summary>An operator's error, as HALCON raises it.</summary>
    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message) { }
    }
}

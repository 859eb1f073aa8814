// Stand-in for the HALCON image library: system settings, timing, transforms and the unused model types.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace HalconDotNet
{
    public class HSystem
    {
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        public static void SetSystem(HTuple systemParameter, HTuple value) { lock (settings) settings[systemParameter] = value.ToString(); }
        public static void SetSystem(string systemParameter, string value) { lock (settings) settings[systemParameter] = value; }
        public static double CountSeconds() => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
    }

    public class HMisc
    {
        /// <summary>Angle from line A to line B in radians, in (-pi, pi], counter-clockwise positive on the screen (rows grow downwards).</summary>
        public static double AngleLl(double rowA1, double columnA1, double rowA2, double columnA2, double rowB1, double columnB1, double rowB2, double columnB2)
        {
            double a = Math.Atan2(-(rowA2 - rowA1), columnA2 - columnA1), b = Math.Atan2(-(rowB2 - rowB1), columnB2 - columnB1);
            double d = b - a;
            while (d <= -Math.PI) d += 2 * Math.PI;
            while (d > Math.PI) d -= 2 * Math.PI;
            return d;
        }
    }

    public class HOperatorSet
    {
        public static void TupleGenConst(HTuple length, HTuple constVal, out HTuple newtuple)
        {
            object v = constVal.Values[0];
            newtuple = new HTuple(System.Linq.Enumerable.Repeat(v, (int)length));
        }
        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height) { throw new NotImplementedException("GetImagePointer1: not on a job's path"); }
        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height) { throw new NotImplementedException("GetImagePointer3: not on a job's path"); }
    }

    /// <summary>A 2D homogeneous transform: row' = a*row + b*col + c, col' = d*row + e*col + f.</summary>
    public class HHomMat2D
    {
        internal double A = 1, B, C, D, E = 1, F;
        public HHomMat2D() { }
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2)
        {
            double t = angle2 - angle1, cos = Math.Cos(t), sin = Math.Sin(t);
            A = cos; B = -sin; D = sin; E = cos;
            C = row2 - (A * row1 + B * column1);
            F = column2 - (D * row1 + E * column1);
        }
    }

    /// <summary>Shape model in HALCON's own file format: the module only loads and frees one and never matches,
    /// so the model keeps the file it was given and nothing reads it back.</summary>
    public class HShapeModel : IDisposable
    {
        byte[] model;
        public HShapeModel() { }
        public void Dispose() { model = null; }
        public void ReadShapeModel(string fileName) { model = System.IO.File.ReadAllBytes(fileName); }
        public void ClearShapeModel() { model = null; }
    }

    public class HOCRMlp { }
    public class HClassMlp { }
}

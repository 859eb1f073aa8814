// Stand-in for the HALCON image library: HObject, the base of every iconic object (a tuple of 0..n objects).
using System;

namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        // null while uninitialized; an array of the derived type's items (Region[], Img[], Contour[]) otherwise.
        // Arrays are never changed once set, so readers on other threads are safe.
        internal object[] items;

        public HObject() { }

        internal object[] Items => items ?? throw new HOperatorException("object not initialized");

        public void Dispose() { items = null; }
        public bool IsInitialized() => items != null;
        public int CountObj() => Items.Length;
        public void GenEmptyObj() { items = NewArray(0); }
        /// <summary>HALCON's own object file format: the file's contents are not read back, the object stays empty.</summary>
        public void ReadObject(string fileName)
        {
            if (!System.IO.File.Exists(fileName)) throw new HOperatorException("file not found: " + fileName);
            items = NewArray(0);
        }

        internal virtual object[] NewArray(int n) => new object[n];
    }
}

/*
 * Interop structs laid out to match a native detection-result buffer so they can be marshaled
 * directly.
 */
using System.Runtime.InteropServices;

namespace Sense.Algorithm.Silicon
{
    public struct AIResult
    {
        public int count;
        public DetectInferenceResultEx candidates;

    }
    [StructLayout(LayoutKind.Sequential)]
    public struct DetectInferenceResultEx
    {
        /// <summary>
        /// ByValArray embeds 5000 structs inline, so at 48 bytes each this field takes 240,000
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5000, ArraySubType = UnmanagedType.Struct)]
        public DetectionResultEx[] candidates;
    }

    /// <summary>
    /// Sequential layout keeps these twelve 4-byte fields in declared order, 48 bytes per element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DetectionResultEx
    {
        public int left_x;
        public int top_y;
        public int right_x;
        public int bottom_y;

        public int row;
        public int col;

        public int global_left_x;
        public int global_top_y;
        public int global_right_x;
        public int global_bottom_x;

        public int classId;
        public float conf;
    }

}

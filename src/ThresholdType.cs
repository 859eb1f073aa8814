/*
 * Threshold mode selector with explicit values zero through four.
 */
namespace Sense.Algorithm.Silicon
{
    public enum ThresholdType
    {
        普通 = 0,
        循环 = 1,
        颜色RGB = 2,
        颜色HSV = 3,
        颜色Plus = 4,
    }
}

/*
 * Region segmentation mode with explicit values from zero to three.
 */
namespace Sense.Algorithm.Silicon
{
    public enum RegionSegType
    {
        固定区域 = 0,
        阈值动态分割 = 1,
        形变动态分割 = 2,
        匹配动态分割 = 3,
    }
}

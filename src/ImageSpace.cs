/*
 * Image channel or color space choice, with values from zero to eight.
 */
namespace Sense.Algorithm.Silicon
{
    public enum ImageSpace
    {
        原始 = 0,
        灰度 = 1,
        红 = 2,
        绿 = 3,
        蓝 = 4,
        色调H = 5,
        饱和度S = 6,
        明度V = 7,
        RGB自定义 = 8,
    }
}

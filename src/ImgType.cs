/*
 * Channel selector whose members are numbered implicitly, from Original = 0 to V = 6.
 */
namespace Sense.Algorithm.Silicon
{
    public enum ImgType
    {
        Original,
        Red,
        Green,
        Blue,
        H,
        S,
        V,
    }
}

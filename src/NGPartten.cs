/*
 * Image format selector, where jpg is 0 and bmp is 1.
 */
namespace Sense.Algorithm.Silicon
{
    public enum NGPartten
    {
        jpg = 0,
        bmp = 1,
    }
}

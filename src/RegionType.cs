/*
 * Rectangle region kind with explicit values zero and one.
 */
namespace Sense.Algorithm.Silicon
{
    public enum RegionType
    {
        无角度矩形 = 0,
        有角度矩形 = 1,
    }
}

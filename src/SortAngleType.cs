/*
 * Angle sort mode with explicit values from zero to two.
 */
namespace Sense.Algorithm.Silicon
{
    public enum SortAngleType
    {
        匹配和排序 = 0,
        只匹配 = 1,
        只排序 = 2,
    }
}

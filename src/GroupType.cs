/*
 * Grouping choice with explicit integer values zero through two.
 */
namespace Sense.Algorithm.Silicon
{
    public enum GroupType
    {
        不作处理 = 0,
        作为去除区域 = 1,
        去除其他 = 2,
    }
}

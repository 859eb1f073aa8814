/*
 * Comparison mode for filtering, stored as integers zero through four.
 */
namespace Sense.Algorithm.Silicon
{
    //筛选标准
    public enum LogicType
    {
        不启用 = 0,
        暗 = 1,
        亮 = 2,
        相等 = 3,
        不相等 = 4
    }
}

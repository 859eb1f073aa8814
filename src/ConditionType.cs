/*
 * Condition combination mode, stored as integers zero through two.
 */
namespace Sense.Algorithm.Silicon
{
    public enum ConditionType
    {
        满足任意一个 = 0,
        满足所有 = 1,
        关闭 = 2
    }
}

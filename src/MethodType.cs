/*
 * Processing method selector, where None is 0 and Threshold is 2.
 */
namespace Sense.Algorithm.Silicon
{
    public enum MethodType
    {
        None = 0, //不处理
        Match = 1,
        Threshold = 2, //普通阈值
    }
}

/*
 * Choice of how NG saves are split, with explicit values zero through six.
 */
namespace Sense.Algorithm.Silicon
{
    public enum SaveNGType
    {
        区分Title工位缺陷类别 = 0,
        区分Title = 1,
        区分工位缺陷类别 = 2,
        区分工位 = 3,
        区分Title工位缺陷名称 = 4,
        区分Title工位缺陷拼音名称 = 5,
        区分Title光颜色 = 6,
    }
}

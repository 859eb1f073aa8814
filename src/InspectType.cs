/*
 * Defect inspection category with explicit values zero and one.
 */
namespace Sense.Algorithm.Silicon
{
    public enum InspectType
    {
        普通瑕疵 = 0,
        特殊瑕疵 = 1,
    }
}

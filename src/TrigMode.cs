/*
 * Trigger mode selector, where Inspect holds value 1 and Software holds 2.
 */
namespace Sense.Algorithm.Silicon
{
    /*********0  连续 1 外部 2 软触*********/
    public enum TrigMode
    {
        Continue = 0,
        Inspect = 1,
        Software = 2,
    }
}

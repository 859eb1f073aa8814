/*
 * Save naming mode with implicit values from channel123 = 0 to titleBigindexPosReverse = 4.
 */
namespace Sense.Algorithm.Silicon
{
    public enum SaveNGMode
    {
        channel123,
        channelabc,
        titleBigindex123,
        titleBigindexabc,
        titleBigindexPosReverse,
    }
}

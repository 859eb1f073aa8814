/*
 * Defect contrast choice with explicit values from zero to two.
 */
namespace Sense.Algorithm.Silicon
{
    public enum DefectContrast
    {
        暗瑕疵 = 0,
        亮瑕疵 = 1,
        所有瑕疵 = 2,
    }
}

/*
 * Camera source selector with fixed integer values from zero to two.
 */
namespace Sense.Algorithm.Silicon
{
    public enum CamType
    {
        Basler = 0,
        Mvs = 1,
        Viewer = 2,
    }
}

/*
 * Positions are numbered from 1, so the default value 0 names no member.
 */
namespace Sense.Algorithm.Silicon
{
    public enum InspectPos
    {
        Pos1 = 1,
        Pos2,
        Pos3,
        Pos4,
        Pos5,
    }
}

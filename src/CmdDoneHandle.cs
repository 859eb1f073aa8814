/*
 * Callback signatures for finished commands, shared-memory image reads and inspection results.
 */
namespace Sense.Algorithm.Silicon
{
    public delegate void CmdDoneHandler(ICmd cmd);

    public delegate void InspectDoneHandler(int nBigIndex, ResultInfo result);
    public delegate void ReadShmImgHandler(ICmd cmd);
}

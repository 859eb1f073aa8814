/*
 * Callback signature carrying a big index, position index, title and result.
 */
namespace Sense.Algorithm.Silicon
{
    public delegate void PosImageProcDoneHandler(int bigIndex, int posIndex, string title, BigResult result);
}

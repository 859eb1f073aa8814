/*
 * Callback signature that receives one finished ResultInfo.
 */
namespace Sense.Algorithm.Silicon
{
    public delegate void ResultProcDoneHandler(ResultInfo result);
}

/*
 * Sort completion callback that takes a single ResultInfo.
 */
namespace Sense.Algorithm.Silicon
{
    public delegate void SortDoneHandler(ResultInfo result);
}

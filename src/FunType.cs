namespace Sense.Algorithm.Silicon
{
    public enum FunType
    {
        /// <summary>
        /// The numbers are explicit, so a new filter needs a new number rather than a reused one.
        /// </summary>
        Mean = 0, //均值滤波
        Median = 1, //中值滤波
        Gray = 2,
        Standard = 3, //方差滤波
        Average = 4, //平均滤波
    }
}

/*
 * Declares an empty defect display class with only a default constructor.
 */
using System.Timers;

using HalconDotNet;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 缺陷显示模块
    /// </summary>
    public class DefectShow
    {
        public DefectShow()
        {
        }        
    }
}

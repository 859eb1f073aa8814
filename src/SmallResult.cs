/*
 * Holds one small image's result: gray value, position and its rotated form, defect levels,
 * per-channel results, file names, AI detections and defect results. All lists start empty.
 */
using System.Collections.Generic;

namespace Sense.Algorithm.Silicon
{
    public class SmallResult
    {
        public int GrayValue { get; set; }
        public double Row { get; set; }
        public double Column { get; set; }
        public DefectLevelInfo DLInfo { get; set; }
        public double AngleRad { get; set; }
        public double RowRotated { get; set; }
        public double ColumnRotated { get; set; }
        /// <summary>
        /// This runs for every new instance, so creating one reads the current product from the
        /// global configuration. The instance starts with that product's OK class.
        /// </summary>
        public int defectID { get; set; } = AppCfg.Cfg.CurrProduct.OKClassID();
        public List<int> NLevels { get; set; } = new List<int>();

        public List<DefectLevelInfo> AllDefectLevel = new List<DefectLevelInfo>();

        public List<int> ChannelResult { get; set; } = new List<int>();
        public List<string> FileNames { get; set; } = new List<string>();

        // AI检测结果
        public List<RegionDetectResult> AiDetects = new List<RegionDetectResult>();
        public List<List<RegionDetectResult>> AiObjDetects = new List<List<RegionDetectResult>>();
        public List<DefectResult> DefectResults = new List<DefectResult>();
        public DetectInferenceResultEx AiResult = default;
    }
}

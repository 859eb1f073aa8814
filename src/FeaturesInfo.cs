/*
 * Groups the shape-feature limits that both defect-info classes nest under their Features
 * property. Each feature has a boolean switch and a Down and Up pair that bound its value, and
 * Condition selects how the individual results combine. Every switch starts true, and the bounds
 * start wide: 0 to 1 for circularity, convexity and rectangularity, -90 to 90 for the angle, and
 * mostly 0 to 2000 for the rest. The class only holds values for the property grid; nothing here
 * evaluates them.
 */
using System.ComponentModel;

namespace Sense.Algorithm.Silicon
{

    /// <summary>
    /// FeatureExpandInfo is the converter the grid uses to display and expand this nested object
    /// inside its parent's grid row.
    /// </summary>
    [TypeConverter(typeof(FeatureExpandInfo))]
    [DefaultProperty("id")]
    [Description("特征筛选信息")]
    [DisplayName("特征筛选")]
    public class FeaturesInfo
    {
        /// <summary>
        /// The default is 满足任意一个; the setting applies to every enabled feature below as a group.
        /// </summary>
        [Category("8特征筛选")]
        [Description("判断条件")]
        [DisplayName("判断条件")]
        [Browsable(true)]
        public ConditionType Condition { get; set; } = ConditionType.满足任意一个;

        [Category("8特征筛选")]
        [Description("是否进行圆满度判断")]
        [DisplayName("圆满度启用")]
        [Browsable(true)]
        public bool RoundnessEnable { get; set; } = true;

        /// <summary>
        /// The bounds start at 0 to 2000, so a new object sets a wide roundness range.
        /// </summary>
        [Category("8特征筛选")]
        [Description("圆满度Roundness下限")]
        [DisplayName("圆满度下限")]
        [Browsable(true)]
        public double RoundnessDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("圆满度Roundness上限")]
        [DisplayName("圆满度上限")]
        [Browsable(true)]
        public double RoundnessUp { get; set; } = 2000;


        [Category("8特征筛选")]
        [Description("是否进行紧密度判断")]
        [DisplayName("紧密度启用")]
        [Browsable(true)]
        public bool CompactnessEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("紧密度Compactness下限")]
        [DisplayName("紧密度下限")]
        [Browsable(true)]
        public double CompactnessDown { get; set; } = 0;


        /// <summary>
        /// The upper compactness bound defaults to 3000, the only 3000 among these limits.
        /// </summary>
        [Category("8特征筛选")]
        [Description("紧密度Compactness上限")]
        [DisplayName("紧密度上限")]
        [Browsable(true)]
        public double CompactnessUp { get; set; } = 3000;

        [Category("8特征筛选")]
        [Description("是否进行空洞数判断")]
        [DisplayName("空洞数启用")]
        [Browsable(true)]
        public bool HolenumEnable { get; set; } = true;


        /// <summary>
        /// Hole counts are stored as double, like every other bound, though they come in whole
        /// numbers.
        /// </summary>
        [Category("8特征筛选")]
        [Description("空洞数hole_num下限")]
        [DisplayName("空洞数下限")]
        [Browsable(true)]
        public double HolenumDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("空洞数hole_num上限")]
        [DisplayName("空洞数上限")]
        [Browsable(true)]
        public double HolenumUp { get; set; } = 2000;


        [Category("8特征筛选")]
        [Description("是否进行空洞面积判断")]
        [DisplayName("空洞面积启用")]
        [Browsable(true)]
        public bool HoleAreaEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("空洞面积hole_area下限")]
        [DisplayName("空洞面积下限")]
        [Browsable(true)]
        public double HoleAreaDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("空洞面积hole_area上限")]
        [DisplayName("空洞面积上限")]
        [Browsable(true)]
        public double HoleAreaUp { get; set; } = 2000;

        [Category("8特征筛选")]
        [Description("是否进行圆度判断")]
        [DisplayName("圆度启用")]
        [Browsable(true)]
        public bool CircularityEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("圆度cirularity下限")]
        [DisplayName("圆度下限")]
        [Browsable(true)]
        public double CircularityDown { get; set; } = 0;


        /// <summary>
        /// Circularity, convexity and rectangularity bounds default to 0 and 1, which matches
        /// features measured on a 0 to 1 scale.
        /// </summary>
        [Category("8特征筛选")]
        [Description("圆度cirularity上限")]
        [DisplayName("圆度上限")]
        [Browsable(true)]
        public double CircularityUp { get; set; } = 1;


        [Category("8特征筛选")]
        [Description("是否进行凸度判断")]
        [DisplayName("凸度启用")]
        [Browsable(true)]
        public bool ConvextyEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("凸度convexty下限")]
        [DisplayName("凸度下限")]
        [Browsable(true)]
        public double ConvextyDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("凸度convexty上限")]
        [DisplayName("凸度上限")]
        [Browsable(true)]
        public double ConvextyUp { get; set; } = 1;


        [Category("8特征筛选")]
        [Description("是否进行矩形度判断")]
        [DisplayName("矩形度启用")]
        [Browsable(true)]
        public bool RectangularityEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("矩形度rectangularity下限")]
        [DisplayName("矩形度下限")]
        [Browsable(true)]
        public double RectangularityDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("矩形度rectangularity上限")]
        [DisplayName("矩形度上限")]
        [Browsable(true)]
        public double RectangularityUp { get; set; } = 1;


        [Category("8特征筛选")]
        [Description("是否进行矩形长度判断")]
        [DisplayName("矩形长度启用")]
        [Browsable(true)]
        public bool Rect2_len1Enable { get; set; } = true;


        /// <summary>
        /// The len1 and len2 pairs bound the two rectangle side measures separately, each from 0 to
        /// 2000 by default.
        /// </summary>
        [Category("8特征筛选")]
        [Description("矩形长度rect2_len1下限")]
        [DisplayName("矩形长度下限")]
        [Browsable(true)]
        public double Rect2_len1Down { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("矩形长度rect2_len1上限")]
        [DisplayName("矩形长度上限")]
        [Browsable(true)]
        public double Rect2_len1Up { get; set; } = 2000;


        [Category("8特征筛选")]
        [Description("是否进行矩形宽度判断")]
        [DisplayName("矩形宽度启用")]
        [Browsable(true)]
        public bool Rect2_len2Enable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("矩形宽度rect2_len1下限")]
        [DisplayName("矩形宽度下限")]
        [Browsable(true)]
        public double Rect2_len2Down { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("矩形宽度rect2_len1上限")]
        [DisplayName("矩形宽度上限")]
        [Browsable(true)]
        public double Rect2_len2Up { get; set; } = 2000;


        [Category("8特征筛选")]
        [Description("是否进行矩形长宽比判断")]
        [DisplayName("矩形长宽比启用")]
        [Browsable(true)]
        public bool Rect2_rateEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("矩形长宽比rect2_len1/rect2_len2下限")]
        [DisplayName("矩形长宽比")]
        [Browsable(true)]
        public double Rect2_rateDown { get; set; } = 0;


        /// <summary>
        /// The ratio bounds apply to len1 divided by len2; for example, len1 30 and len2 10 give 3,
        /// which lies inside the default 0 to 2000.
        /// </summary>
        [Category("8特征筛选")]
        [Description("矩形长宽比rect2_len1/rect2_len2上限")]
        [DisplayName("矩形长宽比上限")]
        [Browsable(true)]
        public double Rect2_rateUp { get; set; } = 2000;


        [Category("8特征筛选")]
        [Description("是否进行矩形角度判断")]
        [DisplayName("矩形角度启用")]
        [Browsable(true)]
        public bool Rect2_angleEnable { get; set; } = true;


        [Category("8特征筛选")]
        [Description("矩形角度rect2_angle下限")]
        [DisplayName("矩形角度下限")]
        [Browsable(true)]
        public double Rect2_angleDown { get; set; } = -90;


        /// <summary>
        /// The angle window defaults to -90 to 90.
        /// </summary>
        [Category("8特征筛选")]
        [Description("矩形角度rect2_angle上限")]
        [DisplayName("矩形角度上限")]
        [Browsable(true)]
        public double Rect2_angleUp { get; set; } = 90;

        /// <summary>
        /// This switch and SkeletonEnabled end in Enabled rather than Enable, so code that refers
        /// to them must use these exact names.
        /// </summary>
        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("中心距偏差")]
        [Browsable(true)]
        public bool Dis_devEnabled { get; set; } = true;


        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("中心距偏差下限")]
        [Browsable(true)]
        public double Dis_devDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("中心距偏差上限")]
        [Browsable(true)]
        public double Dis_devUp { get; set; } = 2000;

        /// <summary>
        /// The skeleton-length switch starts true and its bounds start at 0 to 2000, like most of
        /// the other limits here.
        /// </summary>
        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("骨架长度")]
        [Browsable(true)]
        public bool SkeletonEnabled { get; set; } = true;


        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("骨架长度下限")]
        [Browsable(true)]
        public double SkeletonDown { get; set; } = 0;


        [Category("8特征筛选")]
        [Description("从区域边界到中心的距离的偏差")]
        [DisplayName("骨架长度上限")]
        [Browsable(true)]
        public double SkeletonUp { get; set; } = 2000;

    }
}

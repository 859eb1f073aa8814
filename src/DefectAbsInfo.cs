/*
 * Holds the settings for one fixed-threshold defect check as public properties that a property
 * grid shows and edits. Each property carries category, description and display-name attributes,
 * and the digit at the front of each category string sets where that group falls in the grid's
 * alphabetical category order. The values run in groups: contrast and edge filtering, up to three
 * grey-level bands or a list of colour parameters, morphology sizes, then area, area-ratio,
 * summed-area and count limits with matching reverse flags, and last a nested FeaturesInfo. The
 * class only stores values; nothing in this file reads them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// The property grid asks DefectAbsExpandInfo how to show and expand instances, and it names id
    /// as the property selected first; id is not declared in this class.
    /// </summary>
    [TypeConverter(typeof(DefectAbsExpandInfo))]
    [DefaultProperty("id")]
    [Description("静态缺陷信息")]
    [DisplayName("静态缺陷信息")]
    public class DefectAbsInfo : DefectBaseInfo
    {
        /// <summary>
        /// There is no initializer, so a new object starts at the enum's zero value until it is
        /// set.
        /// </summary>
        [Category("1基本信息")]
        [Description("要检测的缺陷是暗或亮,为动态检测和结果输出")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; }


        [Category("3缺陷处理")]
        [Description("按此像素大小对相邻缺陷连接")]
        [DisplayName("缺陷连接")]
        [Browsable(true)]
        public Double closevalue { get; set; }

        [Category("3缺陷处理")]
        [Description("按此像素大小对相邻缺陷断开")]
        [DisplayName("缺陷断开")]
        [Browsable(true)]
        public Double openvalue { get; set; }

        /// <summary>
        /// erovalue2 and erovalue below share the display name 缩进 and differ only by category, so
        /// the grid shows two entries with the same label.
        /// </summary>
        [Category("3缺陷处理")]
        [Description("区域边缘缩进，防止误判")]
        [DisplayName("缩进")]
        [Browsable(true)]
        public int erovalue2 { get; set; }

        /// <summary>
        /// There is no initializer, so area starts at 0; 0 is not negative, so by its own
        /// description this lower limit is active from construction.
        /// </summary>
        [Category("3面积筛选")]
        [Description("面积大于此值被选出,负值不启用")]
        [DisplayName("面积下限")]
        [Browsable(true)]
        public Double area { get; set; }


        /// <summary>
        /// The default 0 is the value its description treats as off, so the count filter starts
        /// disabled.
        /// </summary>
        [Category("6数量筛选")]
        [Description("缺陷数量大于此值被选出,0不启用")]
        [DisplayName("最小数量")]
        [Browsable(true)]
        public int num1 { get; set; }

        [Category("7其他过滤")]
        [Description("区域边缘缩进，防止误判")]
        [DisplayName("缩进")]
        [Browsable(true)]
        public int erovalue { get; set; }


        [Category("1基本信息")]
        [Description("是否过滤不接触边缘的缺陷")]
        [DisplayName("过滤不接触边缘(内部)")]
        [Browsable(true)]
        public bool filterBorder { get; set; } = false;


        /// <summary>
        /// The chosen mode decides whether the three grey bands or the colorPlus list apply, per
        /// the options its description lists.
        /// </summary>
        [Category("2阈值筛选")]
        [Description("普通-旧传统方法,循环-下限可比上限大,颜色RGB-多颜色空间组合,下同")]
        [DisplayName("阈值方法")]
        [Browsable(true)]
        public ThresholdType thresholdType { get; set; } = ThresholdType.普通;

        /// <summary>
        /// The default first band is 5 to 250; bands 2 and 3 start at -1, so only band 1 is set on
        /// a new object.
        /// </summary>
        [Category("2阈值筛选")]
        [Description("第一组灰度下限，负数不启用")]
        [DisplayName("灰度下限1")]
        [Browsable(true)]
        public Int64 thresholddown { get; set; } = 5;

        [Category("2阈值筛选")]
        [Description("第一组灰度上限，负数不启用")]
        [DisplayName("灰度上限1")]
        [Browsable(true)]
        public Int64 thresholdup { get; set; } = 250;

        [Category("2阈值筛选")]
        [Description("第二组灰度下限，负数不启用")]
        [DisplayName("灰度下限2")]
        [Browsable(true)]
        public Int64 thresholddown2 { get; set; } = -1;

        [Category("2阈值筛选")]
        [Description("第二组灰度上限，负数不启用")]
        [DisplayName("灰度上限2")]
        [Browsable(true)]
        public Int64 thresholdup2 { get; set; } = -1;

        [Category("2阈值筛选")]
        [Description("第三组灰度下限，负数不启用")]
        [DisplayName("灰度下限3")]
        [Browsable(true)]
        public Int64 thresholddown3 { get; set; } = -1;

        [Category("2阈值筛选")]
        [Description("第三组灰度上限，负数不启用")]
        [DisplayName("灰度上限3")]
        [Browsable(true)]
        public Int64 thresholdup3 { get; set; } = -1;


        /// <summary>
        /// Starts as an empty list rather than null, so a new object holds no colour entries.
        /// </summary>
        [Category("2阈值筛选")]
        [Description("颜色RGB,HSV参数")]
        [DisplayName("颜色灰度参数")]
        [Browsable(true)]
        public List<ColorPlus> colorPlus { get; set; } = new List<ColorPlus>();

        


        /// <summary>
        /// With area at 0 and areaUp at 999999, a new object's area window runs from 0 to 999999.
        /// </summary>
        [Category("3面积筛选")]
        [Description("面积大于此值被选出")]
        [DisplayName("面积上限")]
        [Browsable(true)]
        public Double areaUp { get; set; } = 999999;

        /// <summary>
        /// Each reverse flag pairs with one filter group and inverts which outcome counts as OK for
        /// that group.
        /// </summary>
        [Category("3面积筛选")]
        [Description("满足面积逻辑为OK,否则为NG")]
        [DisplayName("面积逻辑取反")]
        [Browsable(true)]
        public Boolean areaReverse { get; set; } = false;


        [Category("4面积比例筛选")]
        [Description("判断面积比例时单颗面积需大于此值")]
        [DisplayName("比例之最小面积")]
        [Browsable(true)]
        public int areaScalearea { get; set; } = 0;

        /// <summary>
        /// The default 25 is non-zero, so by its own description the ratio test starts enabled.
        /// </summary>
        [Category("4面积比例筛选")]
        [Description("面积比例大于此值被选出,0不启用")]
        [DisplayName("面积比例")]
        [Browsable(true)]
        public Double areaScale { get; set; } = 25;

        /// <summary>
        /// The default 0 is the ID of the region the ratio is measured against.
        /// </summary>
        [Category("4面积比例筛选")]
        [Description("计算面积比例时基准区域ID")]
        [DisplayName("比例区域ID")]
        [Browsable(true)]
        public int baseRegion { get; set; } = 0;

        [Category("4面积比例筛选")]
        [Description("满足面积比例逻辑为OK,否则为NG")]
        [DisplayName("面积比例逻辑取反")]
        [Browsable(true)]
        public Boolean areaScaleReverse { get; set; } = false;


        [Category("5面积累加筛选")]
        [Description("判断面积累加时单颗面积需大于此值")]
        [DisplayName("累加之最小面积")]
        [Browsable(true)]
        public int areaAddarea { get; set; } = 0;

        /// <summary>
        /// areaAdd starts at 500 and areaAddMax at Double.MaxValue, so by default only the lower
        /// bound of the summed-area window constrains anything.
        /// </summary>
        [Category("5面积累加筛选")]
        [Description("面积累加大于此值被选出,0不启用")]
        [DisplayName("面积累加下限")]
        [Browsable(true)]
        public Double areaAdd { get; set; } = 500;

        [Category("5面积累加筛选")]
        [Description("面积累加大于此值被选出")]
        [DisplayName("面积累加上限")]
        [Browsable(true)]
        public Double areaAddMax { get; set; } = Double.MaxValue;

        [Category("5面积累加筛选")]
        [Description("满足面积累加逻辑为OK,否则为NG")]
        [DisplayName("面积累加逻辑取反")]
        [Browsable(true)]
        public Boolean areaAddReverse { get; set; } = false;


        [Category("6数量筛选")]
        [Description("判断瑕疵数量时单颗面积需大于此值")]
        [DisplayName("数量之最小面积")]
        [Browsable(true)]
        public int num1area { get; set; } = 0;

        [Category("6数量筛选")]
        [Description("满足数量逻辑为OK,否则为NG")]
        [DisplayName("数量逻辑取反")]
        [Browsable(true)]
        public Boolean num1Reverse { get; set; } = false;

        /// <summary>
        /// Starts as an empty list, so a new object carries no multi-space rules.
        /// </summary>
        [Category("7其他过滤")]
        [Description("多空间判断")]
        [DisplayName("空间逻辑")]
        [Browsable(true)]
        public List<SpaceLogic> SpaceLogics { get; set; } = new List<SpaceLogic>();


        /// <summary>
        /// Each DefectAbsInfo gets its own FeaturesInfo instance at construction, with all of that
        /// class's feature checks switched on.
        /// </summary>
        [Category("8特征筛选")]
        [Description("特征筛选")]
        [DisplayName("特征筛选")]
        [Browsable(true)]
        public FeaturesInfo Features { get; set; } = new FeaturesInfo();




    }
}

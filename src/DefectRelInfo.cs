/*
 * Stores the parameters of a dynamic, local-contrast defect check for editing in a property grid,
 * using the same attribute pattern as DefectAbsInfo. A chosen FunType with a matrixwidth by
 * matrixheight filter window and a grey difference threfun takes the place of fixed grey bands,
 * followed by morphology sizes, area, area-ratio, summed-area and count limits, and a nested
 * FeaturesInfo. Unlike DefectAbsInfo it has no reverse flags and no area upper limits.
 */
using System;
using System.ComponentModel;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// The grid uses DefectRelExpandInfo to display and expand instances.
    /// </summary>
    [TypeConverter(typeof(DefectRelExpandInfo))]
    [DefaultProperty("id")]
    [Description("动态缺陷信息")]
    [DisplayName("动态缺陷信息")]
    public class DefectRelInfo : DefectBaseInfo
    {


        [Category("1基本信息")]
        [Description("要检测的缺陷是暗或亮,为动态检测和结果输出")]
        [DisplayName("缺陷对比")]
        [Browsable(true)]
        public DefectContrast contrast { get; set; }

        [Category("2动态方法")]
        [Description("动态方法的类型，Mean—均值法，Median—中值法，Gray—灰度形态法，Standard—标准差法")]
        [DisplayName("方法类型")]
        [Browsable(true)]
        public FunType funtype { get; set; }

        /// <summary>
        /// matrixwidth and matrixheight have no initializers, so both are 0 on a new object until
        /// they are set.
        /// </summary>
        [Category("2动态方法")]
        [Description("预处理滤波器宽度")]
        [DisplayName("矩阵宽度")]
        [Browsable(true)]
        public int matrixwidth { get; set; }


        [Category("2动态方法")]
        [Description("预处理滤波器高度")]
        [DisplayName("矩阵高度")]
        [Browsable(true)]
        public int matrixheight { get; set; } 


        /// <summary>
        /// Defaults to 12; by its description, a larger value makes the check looser.
        /// </summary>
        [Category("2动态方法")]
        [Description("灰度差,标准值为12，调大宽松")]
        [DisplayName("动态阈值")]
        [Browsable(true)]
        public Int64 threfun { get; set; } = 12;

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
        /// This class has only one edge-shrink value, unlike the two in DefectAbsInfo.
        /// </summary>
        [Category("3缺陷处理")]
        [Description("区域边缘缩进，防止误判")]
        [DisplayName("缩进")]
        [Browsable(true)]
        public int erovalue { get; set; }

        /// <summary>
        /// There is no initializer, so the lower area limit starts at 0.
        /// </summary>
        [Category("4面积筛选")]
        [Description("缺陷面积大于此值被选出")]
        [DisplayName("面积下限")]
        [Browsable(true)]
        public Double areafun { get; set; }

        [Category("5面积比例筛选")]
        [Description("判断面积比例时单颗面积需大于此值")]
        [DisplayName("比例之最小面积")]
        [Browsable(true)]
        public int areafunScalearea { get; set; } = 0;

        [Category("5面积比例筛选")]
        [Description("面积比例大于此值被选出")]
        [DisplayName("面积比例")]
        [Browsable(true)]
        public Double areafunScale { get; set; } = 25;


        [Category("6面积累加筛选")]
        [Description("判断面积累加时单颗面积需大于此值")]
        [DisplayName("累加之最小面积")]
        [Browsable(true)]
        public int areafunAddarea { get; set; } = 0;

        /// <summary>
        /// As in DefectAbsInfo, the summed-area threshold starts at 500 and its per-defect minimum
        /// starts at 0.
        /// </summary>
        [Category("6面积累加筛选")]
        [Description("面积累加大于此值被选出")]
        [DisplayName("面积累加")]
        [Browsable(true)]
        public Double areafunAdd { get; set; } = 500;


        /// <summary>
        /// There is no initializer, so num2 starts at 0.
        /// </summary>
        [Category("7数量筛选")]
        [Description("缺陷个数大于此值被选出")]
        [DisplayName("最小数量")]
        [Browsable(true)]
        public int num2 { get; set; }

        [Category("7数量筛选")]
        [Description("判断瑕疵数量时单颗面积需大于此值")]
        [DisplayName("数量之最小面积")]
        [Browsable(true)]
        public int num2area { get; set; } = 0;

        /// <summary>
        /// Each instance gets its own FeaturesInfo at construction.
        /// </summary>
        [Category("8特征筛选")]
        [Description("特征筛选")]
        [DisplayName("特征筛选")]
        [Browsable(true)]
        public FeaturesInfo Features { get; set; } = new FeaturesInfo();



    }
}

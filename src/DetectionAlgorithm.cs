/*
 * Defines plain setting classes for defect detection. SpaceLogic picks a multi-channel judging
 * mode, an image space and a difference value. ColorPlus keeps lower and upper grey limits for the
 * R, G, B, H, S, V and custom spaces, each pair defaulting to 50 and 100. DefectBaseInfo carries a
 * defect algorithm's id, enable switch, output defect type id and name, image channel and image
 * space. None of the classes has methods or checks, so limits, the 1 to 4 channel range and the
 * rule that imageSpace is not ImageSpace.原始 are left to whoever sets them. The
 * System.ComponentModel attributes only decide how a TypeDescriptor-based property editor groups,
 * labels, describes, hides or locks each value.
 */
using System.Xml.Serialization;
using System.ComponentModel;

using Sense.Common;


namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// SpaceLogic defaults to LogicType.不启用 with ImageSpace.灰度 and a difference value of 5. Its
    /// three properties are independent, and nothing in the class ties logicvalue to the chosen
    /// space or mode.
    /// </summary>
    public class SpaceLogic
    {
        /// <summary>
        /// 多通道判别方法
        /// </summary>
        [Category("2静态方法")]
        [Description("多空间判断")]
        [DisplayName("启用模式")]
        [Browsable(true)]
        public LogicType logicType { get; set; } = LogicType.不启用;

        /// <summary>
        /// 多通道判别方法
        /// </summary>
        [Category("2静态方法")]
        [Description("多空间判断，不可为原始")]
        [DisplayName("空间通道")]
        [Browsable(true)]
        public ImageSpace imageSpace { get; set; } = ImageSpace.灰度;


        /// <summary>
        /// 通道差异值
        /// </summary>
        [Category("2静态方法")]
        [Description("多通道判断")]
        [DisplayName("通道1差异值")]
        [Browsable(true)]
        public int logicvalue { get; set; } = 5;
    }

    /// <summary>
    /// 缺陷的空间设置
    /// </summary>
    public class ColorPlus
    {
        #region "附加项"
        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("红色空间灰度下限")]
        [DisplayName("红色空间灰度下限")]
        public double threDownR { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("红色空间灰度下限")]
        [DisplayName("红色空间灰度下限")]
        public double threUpR { get; set; } = 100.0;


        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("绿色空间灰度下限")]
        [DisplayName("绿色空间灰度下限")]
        public double threDownG { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("绿色空间灰度下限")]
        [DisplayName("绿色空间灰度下限")]
        public double threUpG { get; set; } = 100.0;


        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("蓝色空间灰度下限")]
        [DisplayName("蓝色空间灰度下限")]
        public double threDownB { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("蓝色空间灰度下限")]
        [DisplayName("蓝色空间灰度下限")]
        public double threUpB { get; set; } = 100.0;

        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("色调空间灰度下限")]
        [DisplayName("色调空间灰度下限")]
        public double threDownH { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("色调空间灰度下限")]
        [DisplayName("色调空间灰度下限")]
        public double threUpH { get; set; } = 100.0;

        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("饱和度空间灰度下限")]
        [DisplayName("饱和度空间灰度下限")]
        public double threDownS { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("饱和度空间灰度下限")]
        [DisplayName("饱和度空间灰度下限")]
        public double threUpS { get; set; } = 100.0;

        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("明度空间灰度下限")]
        [DisplayName("明度空间灰度下限")]
        public double threDownV { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("明度空间灰度下限")]
        [DisplayName("明度空间灰度下限")]
        public double threUpV { get; set; } = 100.0;

        /// <summary>
        /// 灰度下限
        /// </summary>
        [Category("基本信息")]
        [Description("自定义空间灰度下限")]
        [DisplayName("自定义空间灰度下限")]
        public double threDownCustom { get; set; } = 50.0;



        /// <summary>
        /// 灰度上限
        /// </summary>
        [Category("基本信息")]
        [Description("自定义空间灰度下限")]
        [DisplayName("自定义空间灰度下限")]
        public double threUpCustom { get; set; } = 100.0;

        #endregion
    }


    /// <summary>
    /// 缺陷算法附加项
    /// </summary>
    public class DefectBaseInfo
    {
        /// <summary>
        /// 缺陷标识
        /// </summary>
        [Category("1基本信息")]
        [Description("缺陷序号，只读且唯一")]
        [DisplayName("序号")]
        [ReadOnly(true)]
        [Browsable(true)]
        public int id { get; set; }

         /// <summary>
        /// 是否启用
        /// </summary>
        [Category("1基本信息")]
        [Description("是否启用当前缺陷检测")]
        [DisplayName("启用")]
        [Browsable(true)]
        public bool enabled { get; set; }




        /// <summary>
        /// 输出的缺陷类型
        /// </summary>
        /// 
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷类型ID")]
        [ReadOnly(false)]
        [Browsable(true)]
        public int defectID { get; set; }


        /// <summary>
        /// 输出的缺陷类型
        /// </summary>
        [Category("1基本信息")]
        [Description("代表按此算法检出时的缺陷类型")]
        [DisplayName("缺陷名称")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string defectClass { get; set; }


        /// <summary>
        /// 检测的通道
        /// </summary>
        [Category("1基本信息")]
        [Description("检测通道1~4,指相机第n次拍到的照片")]
        [DisplayName("检测通道")]
        public int imgchannel { get; set; } = 1;
        /// <summary>
        /// 成像空间
        /// </summary>
        [Category("1基本信息")]
        [Description("如果是彩色图片，则区分颜色空间")]
        [DisplayName("图片空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;
    }
}

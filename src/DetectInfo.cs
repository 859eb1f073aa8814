/*
 * Declares the settings objects for a silicon inspection algorithm: one station's positioning,
 * stitching and crop parameters, plus the parameter sets for scratch, FFT and particle defect
 * detection. The System.ComponentModel attributes (DisplayName, Category, Description, Browsable,
 * ReadOnly) are metadata that property browsers such as the WinForms PropertyGrid use to label,
 * group and lock each entry. ScratchesInfoConverter lets a ScratchesInfo appear in such a grid as
 * one summary string, and lets it be rebuilt from the text typed into that cell. The classes hold
 * data only and run no detection logic themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// Settings for one inspection station. Properties without attributes are still shown by a
    /// PropertyGrid, because Browsable defaults to true; they just fall into the default category
    /// with their code name as the label.
    /// </summary>
    [DefaultValue("id")]
    public class PositionInfo
    {
        /// <summary>
        /// ReadOnly(true) only stops editing in a property grid; code can still assign id through
        /// the public setter.
        /// </summary>
        [DisplayName("工位序号"),ReadOnly(true),Description("工位序号，只读且唯一"), Category("1工位信息"), Browsable(true)]
        public int id { get; set; } = 0;

        [DisplayName("使用AI目标检测"), Description(""), Category("1工位信息"), Browsable(true)]
        public bool AIObjectDetect { set; get; } = false;
        public double RectOffRow { get; set; }
        public double RectOffCol { get; set; }
        public bool UseAI { get; set; }
        public bool GrayEnable { get; set; }=false;

        /// <summary>
        /// Has no initializer, so a new instance starts with zero channels until it is configured.
        /// </summary>
        [DisplayName("检测通道数"), Description("一共拍多少次照片"), Category("2定位参数"),ReadOnly(false),Browsable(true)]
        public int ChannelCount { set; get; }

        public int ImageChannelCount { set; get; } = 1;

        public string ImageType { set; get; } = "byte";

        public bool MergeChannel { set; get; } = false;

        public bool saveLastChannel { set; get; } = false;

        public float match_threshold { set; get; } = 80;

        public float angle_min { set; get; } = -30;

        public float angle_max { set; get; } = 30;

        /// <summary>
        /// The default of 1 leaves the template image at its original size; the description advises
        /// 2, 4 or 8 for larger reductions.
        /// </summary>
        [DisplayName("缩放比例"), Description("模板匹配降采样比例,值越大缩放越严重,建议值2,4,8"), Category("2定位参数"), ReadOnly(false), Browsable(true)]
        public int ResizeRate { set; get; } = 1;

        [DisplayName("模板通道"), Description("模板匹配采用某通道图片"), Category("2定位参数"), ReadOnly(false), Browsable(true)]
        public int model_channel { set; get; } = 0;

        [DisplayName("多通道模板"), Description("是否启用多通道模板匹配"), Category("2定位参数"), ReadOnly(false), Browsable(true)]
        public bool mul_model_channel { set; get; } = true;

        public float strong_thresh { set; get; } = 40;

        [DisplayName("大图宽度"), Description("大图宽度，和AI共用"), Category("3切割拼接参数"), Browsable(true)]
        public int ShmWidth { set; get; }
        [DisplayName("大图高度"), Description("大图高度，和AI共用"), Category("3切割拼接参数"), Browsable(true)]
        public int ShmHeight { set; get; }
        /// <summary>
        /// Carries no attributes, so a grid lists it in the default category under its code name.
        /// The default of 30000000 is used until it is overwritten.
        /// </summary>
        public int ShmSize { set; get; } = 30000000;
        [DisplayName("重叠宽度"), Description("拼接时相邻两张照片的重叠区域Column"), Category("3切割拼接参数"), Browsable(true)]
        public int OverlapWidth { set; get; }
        [DisplayName("重叠高度"), Description("拼接时相邻两张照片的重叠区域Row"), Category("3切割拼接参数"), Browsable(true)]
        public int OverlapHeight { set; get; }
        [DisplayName("扫描行数"), Description("大图的扫描拍照行数"), Category("3切割拼接参数"), Browsable(true)]
        public int ScanRows { set; get; }
        [DisplayName("扫描列数"), Description("大图的扫描拍照列数"), Category("3切割拼接参数"), Browsable(true)]
        public int ScanCols { set; get; }
        [DisplayName("大图数量"), Description("大图的扫描拍照总数"), Category("3切割拼接参数"), Browsable(true)]
        public int ScanCount { set; get; }


        /// <summary>
        /// These lists, and every other collection in this class, start out empty, so a freshly
        /// built instance has no null collections. The public setters still accept null or any
        /// replacement list.
        /// </summary>
        public List<double> RegionModelRows { set; get; } = new List<double>();
        public List<double> RegionModelCols { set; get; } = new List<double>();
        public List<double> RegionModelAngles { set; get; } = new List<double>();

        /// <summary>
        /// Each outer entry is itself a list, giving one list of values per entry instead of the
        /// single flat lists above.
        /// </summary>
        public List<List<double>> MulRegionModelRows { get; set; } = new List<List<double>>();
        public List<List<double>> MulRegionModelCols { get; set; } = new List<List<double>>();
        public List<List<double>> MulRegionModelAngles { get; set; } = new List<List<double>>();


        public List<double> ModelRows { get; set; } = new List<double>();
        public List<double> ModelCols { get; set; } = new List<double>();
        public List<double> ModelAngles { get; set; } = new List<double>();
        public List<double> SerchScores { get; set; } = new List<double>();
        public List<bool> LightModelEnables { get; set; } = new List<bool>();

        [DisplayName("晶粒间距X"), Description("晶粒中心间距X(像素)"), Category("3切割拼接参数"), Browsable(true)]
        public int DistanceX { set; get; }
        [DisplayName("晶粒间距Y"), Description("晶粒中心间距Y(像素)"), Category("3切割拼接参数"), Browsable(true)]
        public int DistanceY { set; get; }
        [DisplayName("晶粒宽度"), Description("晶粒显示到界面的宽度"), Category("3切割拼接参数"), Browsable(true)]
        public int WaferWidth { set; get; }
        [DisplayName("晶粒高度"), Description("晶粒显示到界面的高度"), Category("3切割拼接参数"), Browsable(true)]
        public int WaferHeight { set; get; }
        [DisplayName("双胞判断"), Description("是否根据距离去除双胞误判"), Category("3切割拼接参数"), Browsable(true)]
        public bool SBDisJudge { set; get; } = false;
        [DisplayName("双胞最小宽度"), Description("计算双胞时小于此值认为是双胞"), Category("3切割拼接参数"), Browsable(true)]
        public int WaferSBWidthDown { set; get; }
        [DisplayName("双胞最小高度"), Description("计算双胞时小于此值认为是双胞"), Category("3切割拼接参数"), Browsable(true)]
        public int WaferSBHeightDown { set; get; }
        public double PreThre1 { set; get; } = 100;
        public double PreThre2 { set; get; } = 75;
        [DisplayName("双胞判断"), Description("是否启用距离判断双胞"), Category("3切割拼接参数"), Browsable(true)]
        public bool SBEnabled { set; get; } = false;
        [DisplayName("双胞判断X"), Description("双胞横向最小距离"), Category("3切割拼接参数"), Browsable(true)]
        public int SBDisX { set; get; } = 10;
        [DisplayName("双胞判断Y"), Description("双胞纵向最小距离"), Category("3切割拼接参数"), Browsable(true)]
        public int SBDisY { set; get; } = 10;
        public double DisRate { set; get; } = 0.6;
        [DisplayName("小图高度"), Description("切割保存的小图高度，和AI共用"), Category("3切割拼接参数"), Browsable(true)]
        public int CropHeight { set; get; } = 0;
        [DisplayName("小图宽度"), Description("切割保存的小图宽度，和AI共用"), Category("3切割拼接参数"), Browsable(true)]
        public int CropWidth { set; get; } = 0;
        public double ModelZoomSize { set; get; } = 0.8;//模板尺寸
        /// <summary>
        /// ModelZoomScore and MatchType are public fields, not properties. A PropertyGrid lists
        /// only properties, so these two never appear in the grid, while XmlSerializer does
        /// serialize public fields.
        /// </summary>
        public double ModelZoomScore = 0.9;
        public int MatchType = 0;

        public bool MulRoughModel { set; get; } = false;
        public bool MulShapeModel { set; get; } = false;

        /// <summary>
        /// Together with CheckMaterialThreDown, this gives a default gray range of 150 to 255.
        /// </summary>
        public int CheckMaterialThreUp { set; get; } = 255;//raw Material gray threshold
        public int CheckMaterialThreDown { set; get; } = 150;//raw Material gray threshold
        public double CheckMaterialRate { set; get; } = 0.05;

        public int FieldMdeianSize { set; get; } = 109;
        public int FieldTargetGray { set; get; } = 0;

        /// <summary>
        /// Both lists hold ChannelDefectInfo entries and start empty.
        /// </summary>
        public List<ChannelDefectInfo> Regions { get; set; } = new List<ChannelDefectInfo>();
        public List<ChannelDefectInfo> MulRegions { get; set; } = new List<ChannelDefectInfo>();

        public bool IsReduceSave { get; set; }
    }

    /// <summary>
    /// The TypeConverter attribute makes a property grid show this object as a single summary line
    /// that can be expanded into its members. Category strings are matched exactly, so "基本信息" and
    /// "1基本信息" produce two separate groups.
    /// </summary>
    [DisplayName("划伤缺陷信息")]
    [TypeConverter(typeof(ScratchesInfoConverter))]
    public class ScratchesInfo
    {
        [DisplayName("启用"), Description("是否启用，"), Category("基本信息"), Browsable(true)]
        public bool enabled { get; set; } = false;

        [DisplayName("缺陷类型ID"), ReadOnly(false), Category("1基本信息"), Description("代表按此算法检出时的缺陷类型"), Browsable(true)]
        public int defectID { set; get; } = 0;

        [DisplayName("缺陷名称"),  Category("1基本信息"), Description("代表按此算法检出时的缺陷类型"), Browsable(true),ReadOnly(true)]
        public string defectClass { set; get; }

        [DisplayName("缺陷对比"), Category("1基本信息"), Description("要检测的划伤缺陷是暗或亮"), Browsable(true)]
        public DefectContrast contrast { get; set; }

        /// <summary>
        /// Has no Browsable attribute, so the default of true applies and the grid still shows it.
        /// </summary>
        [DisplayName("图片通道"),Category("基本信息"), Description("图片通道1~3,指相机第n次拍到的照片")]
        public int imgchannel { get; set; } = 1;

        [DisplayName("图片空间"), Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        [DisplayName("模板序号"), Category("1基本信息"), Description("区域转换的模板序号0~1"), Browsable(true)]
        public int modelChannel { get; set; } = 1;

        [DisplayName("使用导数"),  Category("1基本信息"), Description("是否使用求导对图像预处理"), Browsable(true)]
        public bool useDerivate { set; get; } = false;

        [DisplayName("求导平滑值"), Category("1基本信息"), Description("建议值:0.7, 1.0, 1.5, 2.0, 3.0, 4.0, 5.0"), Browsable(true)]
        public double derSigma { set; get; } = 3;

        [DisplayName("平滑值"), Category("参数信息"), Description("按照此值进行直线的平滑，滤除曲线"), Browsable(true)]
        public double smoothvalue { set; get; } = 1.5;

        [DisplayName("线宽低阈值"),  Category("参数信息"), Description("滞后阈值分割的低阈值"), Browsable(true)]
        public double low { set; get; } = 1.0;

        [DisplayName("线宽高阈值"), Category("参数信息"), Description("滞后阈值分割的高阈值"), Browsable(true)]
        public double high { get; set; } = 3;

        [DisplayName("按轮廓筛选"), Category("参数信息"), Description("是否按照轮廓筛选,为true则只有长度参数有效"), Browsable(true)]
        public bool selectType { set; get; } = false;

        [DisplayName("长宽比"), Category("参数信息"), Description("划伤区域长宽比"), Browsable(true)]
        public double whRatio { set; get; } = 15;

        [DisplayName("长度下限"),  Category("参数信息"), Description("划伤区域长度最小值"), Browsable(true)]
        public double minlength { get; set; } = 15;

        [DisplayName("长度上限"), Category("参数信息"), Description("划伤区域长度最大值"), Browsable(true)]
        public double maxlength { get; set; } = 99999;

        [DisplayName("缩进"), Category("参数信息"), Description("划伤区域往内缩进尺寸"), Browsable(true)]
        public int erovalue { get; set; } = 1;
    }





    /// <summary>
    /// Deriving from ExpandableObjectConverter gives the expandable child rows. The overrides add a
    /// one-line summary string and parse such a string back into a ScratchesInfo.
    /// </summary>
    public class ScratchesInfoConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Reports true when the target type is ScratchesInfo itself. For every other target type
        /// it defers to the base converter, which handles string.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(ScratchesInfo))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Accepting string input lets the user type directly into the summary cell. ConvertFrom
        /// below handles that text.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// The summary is a fixed sequence of "label:value" pairs joined by commas. ConvertFrom
        /// depends on this order for the first five pairs, so reordering them here breaks parsing.
        /// The culture argument is not used: ToString formats numbers with the current culture, and
        /// a null defectClass is written as an empty string.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string) &&
                value is ScratchesInfo)
            {
                ScratchesInfo p = (ScratchesInfo)value;
                return "启用:" + p.enabled.ToString() +
                    ",图片通道:" + p.imgchannel.ToString() +
                    ",缺陷类型:" + p.defectID.ToString() +
                    ",缺陷名称:" + p.defectClass +
                    ",模板序号:" + p.modelChannel.ToString() +
                    ",划伤长宽比:" + p.whRatio.ToString() +
                    ",划伤长:" + p.minlength.ToString();
            }
            // Any other request, such as a non-ScratchesInfo value, goes to the base converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string text = (string)value;
                // Parsing starts from the first colon and the first comma. If the text has
                // neither, it falls through to the base converter, which rejects strings it cannot
                // convert.
                int colon = text.IndexOf(':');
                int comma = text.IndexOf(",");
                if (colon != -1 && comma != -1)
                {
                    // Only enabled, channel, defect ID, name and template number are read back.
                    // Every other field keeps the value of the entry being edited, when the grid
                    // supplies it, and its default otherwise.
                    string[] values = new string[5];
                    // Worked example with "a:True,b:2,c:3,d:x,e:1,f:..". On k=0, colon is 1 and
                    // comma is 6, giving Substring(2,4) = "True". On k=1, both searches start at
                    // 7, so colon is 8 and comma is 10, giving "2". The text needs at least five
                    // commas. With fewer, IndexOf returns -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    for (int k = 0; k < values.Length; k++)
                    {
                        if (k > 0)
                        {
                            // The colon search must run before comma is advanced, because both
                            // searches start just after the previous comma. This rule also means
                            // no value may itself contain a comma.
                            colon = text.IndexOf(':', comma + 1);
                            comma = text.IndexOf(',', comma + 1);
                        }
                        values[k] = text.Substring(colon + 1, comma - colon - 1);
                    }
                    // The current value is passed through DeepCopyHelper and is not edited in
                    // place. The instance the grid holds therefore changes only when the returned
                    // object is assigned back. Without a context, a default ScratchesInfo is used.
                    ScratchesInfo p = context?.PropertyDescriptor?.GetValue(context.Instance) is ScratchesInfo old ? DeepCopyHelper.DeepCopyWithXmlSerializer(old) : new ScratchesInfo();
                    // bool.Parse accepts "True" or "False" in any letter case, and int.Parse reads
                    // the current culture. Any other text throws FormatException, which propagates
                    // to the caller.
                    p.enabled = bool.Parse(values[0]);
                    p.imgchannel = int.Parse(values[1]);
                    p.defectID = int.Parse(values[2]);
                    p.defectClass = values[3];
                    p.modelChannel = int.Parse(values[4]);
                    return p;
                }
            }
            // Non-string values, and strings that lack a colon or comma, are passed to the base
            // implementation.
            return base.ConvertFrom(context, culture, value);
        }
    }




    /// <summary>
    /// Holds one FFT-based detection setup. sigma1 and sigma2 share the same DisplayName, so a grid
    /// shows two rows with identical labels, told apart only by their descriptions.
    /// </summary>
    [TypeConverter(typeof(FFTDetectInfoConverter))]
    public class FFTDetectInfo
    {
        [DisplayName("启用"), Description("是否启用，"), Category("参数信息"), Browsable(true)]
        public bool enabled { set; get; } = false;

        [DisplayName("缺陷类型ID"), ReadOnly(false), Category("基本信息"), Description("1基本信息:代表按此算法检出时的缺陷类型"), Browsable(true)]
        public int defectID { set; get; } = 0;

        [DisplayName("缺陷名称"), Category("1基本信息"),  Description("代表按此算法检出时的缺陷类型"), Browsable(true), ReadOnly(true)]
        public string defectClass { set; get; }

        [DisplayName("检测通道"),Category("参数信息"), Description("检测通道1~3,指相机第n次拍到的照片")]
        public int imgchannel { get; set; } = 1;

        [DisplayName("图片空间"), Category("1基本信息"), Description("如果是彩色图片，则区分颜色空间")]
        public ImageSpace imgSpace { get; set; } = ImageSpace.原始;

        [DisplayName("定位通道"),  Category("参数信息"),Description("定位通道1~3,指相机第n次拍到的照片")]
        public int modelChannel { get; set; } = 1;

        /// <summary>
        /// Defaults are 10 along the main direction and 5 perpendicular to it, per the
        /// descriptions.
        /// </summary>
        [DisplayName("滤波Sigma1"), Category("基本信息"), Description("在空间域中主方向的高斯滤波标准差"), Browsable(true)]
        public double sigma1 { set; get; } = 10;

        [DisplayName("滤波Sigma1"), Category("基本信息"), Description("在空间域中垂直方向的高斯滤波标准差"), Browsable(true)]
        public double sigma2 { get; set; } = 5;

        [DisplayName("灰度下限"), Category("基本信息"), Description("色差部分按此灰度范围筛选"), Browsable(true)]
        public double threshold { get; set; } = 100.0;

        [DisplayName("面积下限"), Category("基本信息"), Description("色差部分面积最小值"), Browsable(true)]
        public double area { set; get; } = 450;

        [DisplayName("边缘缩进"), Category("基本信息"), Description("按此值缩进区域后再进行筛选缺陷"), Browsable(true)]
        public int erovalue { get; set; } = 2;
    }


    /// <summary>
    /// Extends DefectBaseInfo with settings for mean-filter preprocessing and for the
    /// difference-based extraction step. Categories are prefixed "2" and "3", so a grid sorts
    /// preprocessing ahead of extraction.
    /// </summary>
    [TypeConverter(typeof(ParticleExpandInfo))]
    [DefaultProperty("id")]
    [DisplayName("颗粒检测信息")]
    [Description("颗粒检测信息")]
    public class ParticleInfo:DefectBaseInfo
    {
        [DisplayName("均值滤波"), Description("预处理滤波器宽度"), Category("2预处理"), Browsable(true)]
        public int meanValue { set; get; } = 0;

        [DisplayName("差分矩阵宽度"), Description("预处理滤波器宽度"), Category("3缺陷提取"), Browsable(true)]
        public int matrixWidth { set; get; } = 35;

        [DisplayName("差分矩阵高度"), Description("预处理滤波器高度"), Category("3缺陷提取"), Browsable(true)]
        public int matrixHeight { set; get; } = 35;

        [DisplayName("差分灰度因子"), Description("差分灰度因子"), Category("3缺陷提取"), Browsable(true)]
        public double stdScale { set; get; } = 0.5;

        /// <summary>
        /// The description marks 0 (disabled) and 3 (equal) as having no effect; the default is
        /// 不相等.
        /// </summary>
        [DisplayName("颗粒灰度类别"), Description("颗粒灰度类别,0不启用和3相等无效"), Category("3缺陷提取"), Browsable(true)]
        public LogicType logicType { set; get; }=LogicType.不相等;

        /// <summary>
        /// With absThresoldUp, this sets the default difference window to 5 through 255.
        /// </summary>
        [DisplayName("灰度差下限"), Description("差分分割灰度阈值下限"), Category("3缺陷提取"), Browsable(true)]
        public int absThresholdDown { set; get; } = 5;

        [DisplayName("灰度差上限"), Description("差分分割灰度阈值上限"), Category("3缺陷提取"), Browsable(true)]
        public int absThresoldUp { set; get; } = 255;

        [DisplayName("缺陷连接值"), Description("缺陷连接值"), Category("3缺陷提取"), Browsable(true)]
        public double closeValue { set; get; } = 3.5;

        /// <summary>
        /// With maxArea, this gives a default accepted area range of 10 to 100.
        /// </summary>
        [DisplayName("最小面积"), Description("最小面积"), Category("3缺陷提取"), Browsable(true)]
        public int minArea { get; set; } = 10;

        [DisplayName("最大面积"), Description("最大面积"), Category("3缺陷提取"), Browsable(true)] 
        public int maxArea { set; get; } = 100;

        [DisplayName("最小灰度振幅"), Description("最小灰度振幅"), Category("3缺陷提取"), Browsable(true)] 
        public int minRange { get; set; } = 10;
    }
}

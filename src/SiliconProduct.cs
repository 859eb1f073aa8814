/*
 * Describes one product for inspection and the per-region detection settings it uses. ProductInfo
 * holds identity fields, large-image size, save options, inspection positions, region settings and
 * the list of defect classes, and answers lookups over those lists. Most lookups search by id or
 * name, take the first match and fall back to null, 0, a default name or a default colour.
 * ChannelDefectInfo bundles the valid grey range with the blob, particle, scratch and
 * colour-difference defect settings for one region. It can switch which of these groups a property
 * editor shows by rewriting the Browsable attribute at runtime through reflection.
 */
using System.ComponentModel;
using Sense.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace Sense.Algorithm.Silicon
{
    [DefaultValue("id")]
    [DisplayName("产品信息")]
    public class ProductInfo
    {
        [Category("1产品信息")]
        [Description("产品序号，只读且唯一")]
        [DisplayName("产品序号")]
        [ReadOnly(true)]
        [Browsable(true)]
        public int id { get; set; }

        [DisplayName("GuID,唯一")]
        [Browsable(false)]
        public string materialID {get;set;}

        [Category("1产品信息")]
        [Description("产品模型，只读且唯一")]
        [DisplayName("产品模型")]
        [ReadOnly(false)]
        [Browsable(true)]
        public string model { get; set; }

        [Category("1产品信息")]
        [Description("产品名称")]
        [DisplayName("产品名称")]
        [Browsable(true)]
        public string name { get; set; }

        public string ai_model_path { get; set; }

        /// <summary>
        /// 存储位置信息
        /// </summary>
        public List<PositionInfo> Positions { get; set; } = new List<PositionInfo>();

        /// <summary>
        /// 通过ID查寻位置信息
        /// </summary>
        /// <returns></returns>
        public PositionInfo GetPos(int id)
        {
            // Returns the first position whose id matches, or null for an empty list or no match.
            PositionInfo posInfo = null;
            for (int i = 0; i < Positions.Count; i++)
            {
                if (Positions[i].id == id)
                {
                    posInfo = Positions[i];
                    break;
                }
            }
            return posInfo;
        }

        /// <summary>
        /// 通过检测位置查寻位置信息
        /// </summary>
        /// <returns></returns>
        public PositionInfo GetPos(InspectPos pos)
        {
            // Relies on the InspectPos value equalling a position's id. An enum member whose
            // numeric value is 2 finds the position with id 2.
            return GetPos((int)pos);
        }


        [Category("3切割拼接参数")]
        [DisplayName("大图宽度")]
        [Description("大图宽度，和AI共用")]
        [Browsable(true)]
        public int ShmWidth { get; set; }


        [Category("3切割拼接参数")]
        [DisplayName("大图高度")]
        [Description("大图高度，和AI共用")]
        [Browsable(true)]
        public int ShmHeight { get; set; }

        public bool IsReduceSave { get; set; }

        public string xmlName { get; set; }


        public NGPartten Partten { get; set; } = NGPartten.jpg;
        public List<ChannelDefectInfo> Regions { get; set; } = new List<ChannelDefectInfo>();
        public List<List<ChannelDefectInfo>> MulRegions { get; set; } = new List<List<ChannelDefectInfo>>();


        public SaveNGType SaveType { get; set; } = SaveNGType.区分Title;


        public SaveNGMode SaveMode { get; set; } = SaveNGMode.channel123;

        /// <summary>
        /// 支持依次加载，完成不同区域设置
        /// </summary>
        [Browsable(false)]
        public string test1 {get;set;}="null";


        public List<DefectClass> NGClasses { get; set; } = new List<DefectClass>();


        /// <summary>
        /// 给定契合ID，则检出Mark点缺陷乎
        /// </summary>
        /// <returns></returns>
        public int MarkClassID()
        {
            // Substring match on the defect name, where the first hit wins. 0 is returned when
            // none matches, which cannot be told apart from a class whose real ID is 0.
            int markClassID = 0;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].DefectName.Contains("Mark点"))
                {
                    markClassID = NGClasses[i].ID;
                    break;
                }
            }
            return markClassID;
        }

        /// <summary>
        /// 给定契合ID，则检出OK图
        /// </summary>
        /// <returns></returns>
        public int OKClassID()
        {
            // Exact, case-sensitive match against the four listed names. The first matching
            // class's ID is returned, else 0.
            int okClassID = 0;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].DefectName == "OK" || NGClasses[i].DefectName == "良品" || NGClasses[i].DefectName == "合格" ||NGClasses[i].DefectName== "正常")
                {
                    okClassID = NGClasses[i].ID;
                    break;
                }
            }
            return okClassID;
        }

        /// <summary>
        /// 查找双胞缺陷ID
        /// </summary>
        /// <returns></returns>
        public int ShuangBaoID()
        {
            // There is no break here, so with several matching classes the last one's ID is
            // returned. Names equal to the empty string are skipped before Contains is called.
            int shuangBaoClassID = 0;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].DefectName != "" && NGClasses[i].DefectName.Contains("双胞"))
                {
                    shuangBaoClassID = NGClasses[i].ID;
                }
            }
            return shuangBaoClassID;
        }

        /// <summary>
        /// 依据缺陷序号查缺陷类型
        /// </summary>
        /// <returns></returns>
        public string GetNGClassName(int id)
        {
            // Falls back to the fixed default name when no class has this ID, so a missing ID
            // still yields a name rather than null.
            string cname = "其他";

            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].ID == id)
                {
                    cname = NGClasses[i].DefectName;
                    break;
                }
            }
            return cname;
        }

        /// <summary>
        /// 依据缺陷等级查缺陷类型
        /// </summary>
        /// <returns></returns>
        public DefectClass GetDefectByLevel(int id)
        {
            DefectClass dclass = null;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                // OKClassID is rescanned on every pass and returns 0 when there is no OK-type
                // class, so in that case a class with ID 0 is skipped too. For example, with no OK
                // class and classes {ID 0, level 1} and {ID 3, level 1}, GetDefectByLevel(1)
                // returns the ID 3 class.
                if (NGClasses[i].NGLevel == id && NGClasses[i].ID != OKClassID())
                {
                    dclass = NGClasses[i];
                    break;
                }
            }
            return dclass;
        }

          /// <summary>
        /// 依据缺陷名称查缺陷类型
        /// </summary>
        /// <returns></returns>
        public DefectClass GetDefectByName(string name)
        {
             DefectClass dclass = null;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                // Plain == comparison, so the match is exact and case-sensitive. Returns null if
                // nothing matches.
                if (NGClasses[i].DefectName == name)
                {
                    dclass = NGClasses[i];
                    break;
                }
            }
            return dclass;
        }

        /// <summary>
        /// 依据缺陷序号查缺陷类型
        /// </summary>
        /// <returns></returns>
        public DefectClass GetDefectByID(int id)
        {
            // Returns the whole class object where GetNGClassName returns only its name, and null
            // when the ID is unknown.
            DefectClass dclass = null;
            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].ID == id)
                {
                    dclass = NGClasses[i];
                    break;
                }
            }
            return dclass;
        }


        /// <summary>
        /// 依据缺陷序号查缺陷类型颜色
        /// </summary>
        /// <returns></returns>
        public string GetNGClassColor(int id)
        {
            // Default colour for unknown IDs. A matched class returns its Color as stored, even if
            // that is empty.
            string color = "#00CC00";

            for (int i = 0; i < NGClasses.Count; i++)
            {
                if (NGClasses[i].ID == id)
                {
                    color = NGClasses[i].Color;
                    break;
                }
            }
            return color;
        }

    }


    /// <summary>
    /// Settings for one inspection region. The numeric prefixes in the Category names make the
    /// groups sort in number order when categories are listed alphabetically.
    /// </summary>
    [DefaultProperty("id")]
    [Description("区域参数")]
    [DisplayName("区域信息")]
    public class ChannelDefectInfo
    {
        [Category("01、基本信息")]
        [Description("区域序号，只读且唯一")]
        [DisplayName("序号")]
        [ReadOnly(true)]
        [Browsable(false)]
        public int id { get; set; }


         /// <summary>
        /// 是否启用背景补偿
        /// </summary>
        [Category("01、基本信息")]
        [Description("通常亮场启用,暗场关闭")]
        [DisplayName("是否启用平场")]
        [Browsable(true)]
        public bool IsField { get; set; } = false;

        /// <summary>
        /// Together with CheckThreUp, this bounds the grey range treated as the valid detection
        /// area, defaulting to 50 through 255. Nothing here keeps the lower value below the upper.
        /// </summary>
        [Category("01、基本信息")]
        [Description("有效检测区域灰度下限")]
        [DisplayName("检测区域灰度下限")]
        [Browsable(true)]
        public int CheckThreDown { get; set; } = 50;

        [Category("01、基本信息")]
        [Description("有效检测区域灰度上限")]
        [DisplayName("检测区域灰度上限")]
        [Browsable(true)]
        public int CheckThreUp { get; set; } = 255;

        [Category("02、静态瑕疵缺陷1")]
        [Browsable(true)]
        public DefectAbsInfo AbsBlobDefect1 { get; set; } = new DefectAbsInfo();

        [Category("03、静态瑕疵缺陷2")]
        [Browsable(true)]
        public DefectAbsInfo AbsBlobDefect2 { get; set; } = new DefectAbsInfo();

        [Category("04、静态瑕疵缺陷3")]
        [Browsable(true)]
        public DefectAbsInfo AbsBlobDefect3 {get;set;} = new DefectAbsInfo();

        [Category("05、动态瑕疵缺陷1")]
        [Browsable(true)]
        public DefectRelInfo RelBlobDefect1 { get; set; } = new DefectRelInfo();

        [Category("06、动态瑕疵缺陷2")]
        [Browsable(true)]
        public DefectRelInfo RelBlobDefect2 { get; set; } = new DefectRelInfo();

        [Category("07、动态瑕疵缺陷3")]
        [Browsable(true)]
        public DefectRelInfo RelBlobDefect3 { get; set; } = new DefectRelInfo();

        /// <summary>
        /// Has no Browsable attribute and is not touched by SetAvgShow, so it stays visible
        /// whichever mode is set.
        /// </summary>
        [Category("08、颗粒缺陷")]
        public ParticleInfo ParicleDefect { get; set; } = new ParticleInfo();


        [Category("09、划痕检测")]
        [Browsable(true)]
        public ScratchesInfo ScratchesDefect { get; set; } = new ScratchesInfo();


        [Category("10、色差缺陷")]
        [Browsable(true)]
        public FFTDetectInfo FFTDefect { get; set; } = new FFTDetectInfo();


        /// <summary>
        /// 是否显示平均值相关属性
        /// </summary>
        /// <param name="bShow"></param>
        public void SetAvgShow(bool bShow)
        {
            // true shows the six absolute and relative blob groups and hides the scratch and
            // colour-difference groups, and false does the reverse, so after a call only one of
            // the two sets is visible.
            SetPropertyAttribute(this, "AbsBlobDefect1", typeof(BrowsableAttribute), "browsable", bShow);
            SetPropertyAttribute(this, "AbsBlobDefect2", typeof(BrowsableAttribute), "browsable", bShow);
            SetPropertyAttribute(this, "AbsBlobDefect3", typeof(BrowsableAttribute), "browsable", bShow);
            SetPropertyAttribute(this, "RelBlobDefect1", typeof(BrowsableAttribute), "browsable", bShow);
            SetPropertyAttribute(this, "RelBlobDefect2", typeof(BrowsableAttribute), "browsable", bShow);
            SetPropertyAttribute(this, "RelBlobDefect3", typeof(BrowsableAttribute), "browsable", bShow);

            SetPropertyAttribute(this, "ScratchesDefect", typeof(BrowsableAttribute), "browsable", !bShow);
            SetPropertyAttribute(this, "FFTDefect", typeof(BrowsableAttribute), "browsable", !bShow);
        }



        /// <summary>
        /// 设置控件属性的特性值
        /// </summary>
        /// <param name="obj">控件</param>
        /// <param name="propertyName">想要设置的属性的名称</param>
        /// <param name="attrType">想要设置的特性类型</param>
        /// <param name="attrField">想要设置的特性类型中的字段名</param>
        /// <param name="value">需要设置的特性值</param>
        private void SetPropertyAttribute(object obj, string propertyName, Type attrType, string attrField, object value)
        {
            // Works on the descriptor's attribute instance rather than on the property value. An
            // unknown propertyName gives a null descriptor, and the next line throws.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(obj);               //得到控件类型的实例
            Attribute attr = pdc[propertyName].Attributes[attrType];                            //获取控件属性(propertyName)的特性
            // Depends on the attribute type holding a non-public instance field with exactly the
            // name passed in attrField. If none exists, field is null and the ?. call silently
            // changes nothing.
            var field = attrType.GetField(attrField, System.Reflection.BindingFlags.Instance |
                                                     System.Reflection.BindingFlags.NonPublic); //通过反射得到特性中的BrowsableAttribute字, 为FieldInfo的实例
            field?.SetValue(attr, value);                                                       //再将控件属性的特性(attr)中的字段(BrowsableAttribute)通过反射改为value
                                                                                                //到这一步，控件的属性(propertyName)显示行为已经发生了改变
        }




        [Browsable(false)]
        public string xmlName { get; set; }
    }
}

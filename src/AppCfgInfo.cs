/*
 * Holds the application-wide settings for the inspection program: save and display switches,
 * thread counts, disk and share paths, the AI defect table, network settings and the product list.
 * The products and allTypeList lists are marked XmlIgnore, so XML loading leaves both at their
 * empty defaults, and lookups against them find nothing until other code fills them. Setting
 * currrentProductID looks the product up through GetProduct and caches it in CurrProduct, so the
 * product list has to be in place before the id is assigned. The lookup methods scan their lists
 * in order and return null or false when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


using Sense.Common;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// The Serializable attribute covers binary-style serialization, where the NonSerialized field
    /// currProduct is skipped. XML serialization instead skips the XmlIgnore members and any
    /// property without a setter, such as ProductCount.
    /// </summary>
    [Serializable]
    public class AppCfgInfo
    {
        /// <summary>
        /// 程序的参数
        /// </summary>
        public AppCfgInfo()
        {
        }


        /// <summary>
        /// 测试模式，部分功能不启用
        /// </summary>
        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("为True时部分功能不可用")]
        [System.ComponentModel.DisplayName("测试模式")]
        [System.ComponentModel.Browsable(true)]
        public bool testMode { get; set; }
        /// <summary>
        /// 1.所有图片都保存 2.仅保存NG图片 3.保存除无芯片区域(一般指背面)的NG图片
        /// </summary>
        public int saveMode { get; set; }

        /// <summary>
        /// 指定某个图片路径
        /// </summary>
        public string singleImgPath { get; set; }

        /// <summary>
        /// 保存天数
        /// </summary>
        public int saveDays { get; set; }





        public string save_path { get; set; }

       

        public double ratio_ok { get; set; }


        /// <summary>
        /// 通过ID查寻AI缺陷属性
        /// </summary>
        /// <returns></returns>
        public AIDefectClass GetAIDefect(int id) 
        {
            // Linear search from the start of AIDefects. The break makes the first entry whose ID
            // equals id win, and null comes back for an empty list or no match, so callers must
            // check for null.
            AIDefectClass defect= null;
            for (int i = 0; i < AIDefects.Count; i++)
            {
                if (AIDefects[i].ID == id)
                {
                    defect = AIDefects[i];
                    break;
                }
            }
            return defect;
        }



        /// <summary>
        /// 产品数量
        /// </summary>
        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("产品数量")]
        [System.ComponentModel.DisplayName("产品数量")]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(true)]
        public int ProductCount
        {
            // Computed from products on every read, so it reports 0 after XML loading until
            // products is filled. It has no setter, so it is never stored.
            get
            {
                return products.Count;
            }
        }
        /// <summary>
        /// Backing field kept apart from currProduct, so the id survives even when no product
        /// matches it.
        /// </summary>
        int currproductID;
        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("当前产品序号")]
        [System.ComponentModel.DisplayName("当前产品")]
        [System.ComponentModel.Browsable(true)]
        public int currrentProductID
        {
            get 
            { 
                return currproductID;
            }
            set 
            {
                currproductID = value;
                // GetProduct returns null when the id is missing. With products holding ids 1 and
                // 2, assigning 3 leaves currrentProductID at 3 but CurrProduct null, so assign
                // this only after products is populated.
                currProduct = GetProduct(value);
            }
        }


        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("模板产品序号，添加新型号时按此类型添加")]
        [System.ComponentModel.DisplayName("模板产品")]
        [System.ComponentModel.Browsable(true)]
        public int modelProductID { get; set; }

        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("当前设置产品序号")]
        [System.ComponentModel.DisplayName("当前设置产品")]
        [System.ComponentModel.Browsable(true)]
        public int setProductID { get; set; }

        /// <summary>
        /// 当前产品
        /// </summary>
        [NonSerialized()]
        private ProductInfo currProduct;

        /// <summary>
        /// Returns the product last assigned here, or the one looked up when currrentProductID was
        /// set.
        /// </summary>
        [XmlIgnore]
        public ProductInfo CurrProduct
        {
            get
            {
                return currProduct;
            }
            // Assigning CurrProduct directly does not change currrentProductID, so the stored id
            // and the cached product can point at different entries.
            set
            {
                currProduct = value;
            }
        }



        /// <summary>
        /// Unlike the other lookups, this loop has no break. When several entries share an AiId,
        /// the last one in allTypeList is returned, and null when none match.
        /// </summary>
        public DalvarixType GetDalvarixType(int id)
        {
            DalvarixType dalvarixType = null;
            for (int i = 0; i < allTypeList.Count; i++)
            {
                if (allTypeList[i].AiId == id)
                {
                    dalvarixType = allTypeList[i];
                }
            }
            return dalvarixType;
        }

        /// <summary>
        /// 错误图片保存路径，只需要设置磁盘名称
        /// </summary>
        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("错误图片保存路径，只需要设置盘符")]
        [System.ComponentModel.DisplayName("错误图片盘符")]
        [System.ComponentModel.Browsable(true)]
        public string errImageDisk { get; set; }


        /// <summary>
        /// 是否保存错误图片
        /// </summary>
        [System.ComponentModel.Category("1基本信息")]
        [System.ComponentModel.Description("是否保存错误图片")]
        [System.ComponentModel.DisplayName("错误图片盘符")]
        [System.ComponentModel.Browsable(true)]
        public bool errImageFlag { get; set; }


        /// <summary>
        /// X 中心位置(mm)
        /// </summary>
        public double CenterX { get; set; }

        /// <summary>
        /// Y 中心位置(mm)
        /// </summary>
        public double CenterY { get; set; }

        /// <summary>
        /// Browsable(false) hides this from the property editor while it stays an ordinary public,
        /// serializable property.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string xmlName { get; set; }


        /// <summary>
        /// 调试线程数
        /// </summary>
        public int debuggerThreadCount { get; set; } = 8;

        /// <summary>
        /// 是否保存TXT
        /// </summary>
        public bool saveTxt { get; set; } = false;

        /// <summary>
        /// 是否保存CSV
        /// </summary>
        public bool saveReport { get; set; } = false;

        /// <summary>
        /// 是否保存CSV
        /// </summary>
        public bool saveAllReport { get; set; } = false;

        /// <summary>
        /// 输出模式
        /// </summary>
        public bool defectOutType { get; set; } = false;

        /// <summary>
        /// 算法线程
        /// </summary>
        public int procThreadCount { get; set; } = 12;



        /// <summary>
        /// 保存旋转 OCR用
        /// </summary>
        public bool saveRotate { get; set; } = false;

        /// <summary>
        /// 显示模式
        /// </summary>
        public bool showMode { get; set; } = false;

        /// <summary>
        /// 显示优化
        /// </summary>
        public bool showTest { get; set; } = false;

        /// <summary>
        /// 全表处理标志
        /// </summary>
        public bool procAll { get; set; } = false;

        /// <summary>
        /// 保存OK图片标志
        /// </summary>
        public bool save_ok { get; set; } = false;
        /// <summary>
        /// 保存NG图片标志
        /// </summary>
        public bool save_ng { get; set; } = true;


        /// <summary>
        /// OK图片保存数量
        /// </summary>
        public int save_ok_count { get; set; } = 1;

        /// <summary>
        /// 是否启用共享磁盘
        /// </summary>
        public bool  ShareEnable { get; set; } = false;
        /// <summary>
        /// 共享磁盘路径
        /// </summary>
        public string ImagePath { get; set; } = "Z:";

        /// <summary>
        /// 本地保存磁盘路径
        /// </summary>
        public string SaveDisk { get; set; } = "D";

        /// <summary>
        /// 本地路径
        /// </summary>
        public string MachinePath { get; set; } = "D:\\Sense\\Sense_Dalvarix_Semiautomatic\\bin\\Debug\\Configurations";

        /// <summary>
        /// 本地路径
        /// </summary>
        public string MainMachinePath { get; set; } = "D:\\Sense\\Sense_Dalvarix_Semiautomatic\\bin\\Debug\\Configurations";

        /// <summary>
        /// 所有AI集合
        /// </summary>
        public System.Collections.Generic.List<AIDefectClass> AIDefects { get; set; } = new List<AIDefectClass>();

        public bool SaveNoChip { get; set; } = false;

        /// <summary>
        /// 网口设置
        /// </summary>
        [System.ComponentModel.Category("2网口信息")]
        [System.ComponentModel.Browsable(true)]
        public LanInfo lanPort { set; get; } = new LanInfo();


        /// <summary>
        /// 产品列表
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DisplayName("产品信息")]
        [System.ComponentModel.Description("产品集合")]
        [XmlIgnore]
        public List<ProductInfo> products { get; set; } = new List<ProductInfo>();

        /// <summary>
        /// Excluded from XML like products, so it must be filled by other code after load before
        /// GetDalvarixType can find anything.
        /// </summary>
        [XmlIgnore]
        public List<DalvarixType> allTypeList { get; set; } = new List<DalvarixType>();


        /// <summary>
        /// 获取产品参数
        /// </summary>
        /// <param name="nID"></param>
        /// <returns></returns>
        public ProductInfo GetProduct(int nID)
        {
            // Returns the first product whose id equals nID, or null. Because products is
            // XmlIgnore, this finds nothing until the list has been filled after loading.
            ProductInfo product = null;
           
            foreach (var p in products)
            {
                if (p.id == nID)
                { 
                    product = p;
                    break;
                }
            }
            return product;
        }

        /// <summary>
        /// 测试产品是否存在
        /// </summary>
        /// <param name="nID"></param>
        /// <returns></returns>
        public bool ExsitProduct(int nID)
        {
            bool bexsit = false;
            // Same scan as GetProduct, reduced to a yes/no answer, and equivalent to
            // GetProduct(nID) != null.
            foreach (var p in products)
            {
                if (p.id == nID)
                { 
                    bexsit = true;
                    break;
                }
            }
            return bexsit;
        }
    }
}

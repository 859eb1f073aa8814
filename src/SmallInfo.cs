/*
 * Holds the inspection state of one small image cut from a large image, together with the
 * HALCON-backed helper types it refers to, and reduces the defects found on that image to a single
 * result class. Detection code fills the lists (channel images, regions, FlawInfo features, defect
 * IDs, level entries). SortDefectLevel or SortNGLevel then picks the entry with the lowest level
 * and writes it to defectID. Dispose releases the HALCON objects last. FlawInfo and PreFlawInfo
 * derive shape features from an HRegion by identical steps, DefectLevelInfo supplies the ordering
 * by LevelID, and TimeCount measures elapsed milliseconds.
 */
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 小图信息
    /// </summary>
    public class SmallInfo : IDisposable
    {
        /// <summary>
        /// 匹配结果行坐标
        /// </summary>
        public HTuple MatchRows;
        /// <summary>
        /// 匹配结果列坐标
        /// </summary>
        public HTuple MatchColumns;
        /// <summary>
        /// 匹配结果角度
        /// </summary>
        public HTuple MatchAngle;
        /// <summary>
        /// 图片文件名
        /// </summary>
        public string fileName = "ok";
        /// <summary>
        /// 该小图在哪些文件名路径中
        /// </summary>
        public List<string> FileNames { get; set; } = new List<string>();
        /// <summary>
        /// 同一小图对应的多通道图像列表
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// 小图画框
        /// </summary>
        public List<RegionDetectResult> AiDetects = new List<RegionDetectResult>();
        /// <summary>
        /// 模块区域AI检测结果
        /// </summary>
        public List<List<RegionDetectResult>> AiObjDetects = new List<List<RegionDetectResult>>();
        /// <summary>
        /// 检测结果
        /// </summary>
        public List<DefectResult> DefectResults = new List<DefectResult>();

        /// <summary>
        /// 特征信息
        /// </summary>
        public List<FlawInfo> Flaws { get; set; } = new List<FlawInfo>();
        /// <summary>
        /// 测量的原始数据信息
        /// </summary>
        public List<MeaData> MeaDatas { get; set; } = new List<MeaData>();
        /// <summary>
        /// 缺陷类型列表
        /// </summary>
        public List<int> DefectLst { get; set; } = new List<int>();
        /// <summary>
        /// 点位模板匹配后的模型轮廓信息
        /// </summary>
        public List<HXLDCont> hMatchContours { get; set; } = new List<HXLDCont>();
        /// <summary>
        /// 多个NG缺陷的级别列表
        /// </summary>
        public List<int> NLevels { get; set; } = new List<int>();
        /// <summary>
        /// 缺陷等级排序列表
        /// </summary>
        public List<DefectLevelInfo> AllDefectLevel = new List<DefectLevelInfo>();
        /// <summary>
        /// 缺陷等级信息
        /// </summary>
        public DefectLevelInfo DLInfo { get; set; }
        /// <summary>
        /// 当前缺陷等级ID
        /// </summary>
        public int defectID { get; set; } = AppCfg.Cfg.CurrProduct.OKClassID();
        /// <summary>
        /// 通道结果
        /// </summary>
        public List<int> ChannelResult = new List<int>();

        /// <summary>
        /// 缺陷数据
        /// </summary>
        public DefectData defectData { get; set; } = new DefectData();

        /// <summary>
        /// 区域结果(1级列表通过ModelID区分，2级字典通过RegionID区分，3级列表通过ChannelID区分，4级列表是多个PreflawInfo)
        /// </summary>
        public List<Dictionary<int, List<List<PreFlawInfo>>>> PreFlaws { get; set; } = new List<Dictionary<int, List<List<PreFlawInfo>>>>();

        /// <summary>
        /// 算法区域内PoroRegions中各个快分割后的小区域是否存在缺陷res，1级列表通过ModelID区分，2级字典通过RegionID区分res是否被标记为缺陷了
        /// </summary>
        public List<Dictionary<int, List<bool>>> RegionResult { get; set; } = new List<Dictionary<int, List<bool>>>();

        /// <summary>
        /// 小图位于大图的哪一个位置
        /// </summary>
        public int BigIndex { get; set; }
        /// <summary>
        /// 小图在大图的哪个点位Y值
        /// </summary>
        public double Row { get; set; }
        /// <summary>
        /// 小图在大图的哪个点位X值
        /// </summary>
        public double Column { get; set; }
        /// <summary>
        /// 小图在大图的哪个点的角度
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// 小图在大图的Perspective和Rotation转换过后的Row
        /// </summary>
        public double RowTrans { get; set; }
        /// <summary>
        /// 小图在大图的Perspective和Rotation转换过后的Column
        /// </summary>
        public double ColumnTrans { get; set; }
        /// <summary>
        /// 圆角区域
        /// </summary>
        public HRegion Rect { get; set; }
        /// <summary>
        /// 多个算法的区域list
        /// </summary>
        public List<List<HRegion>> RegionTrans { get; set; } = new List<List<HRegion>>();
        /// <summary>
        /// 多个算法的区域list
        /// </summary>
        public List<List<RegionTuple>> RegionTransTuple { get; set; } = new List<List<RegionTuple>>();
        /// <summary>
        /// 多个算法的区域list腐蚀
        /// </summary>
        public List<List<HRegion>> RegionTransEro { get; set; } = new List<List<HRegion>>();
        /// <summary>
        /// 多个算法的区域list腐蚀
        /// </summary>
        public List<List<RegionTuple>> RegionTransTupleEro { get; set; } = new List<List<RegionTuple>>();
        /// <summary>
        /// 处理时间
        /// </summary>
        public double ProcTime { get; set; }
        /// <summary>
        /// 是否双包
        /// </summary>
        public bool IsSB { get; set; }
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShowed { get; set; }

        /// <summary>
        /// 是否有完整补偿结果，用来判断是否可以进行缺陷级别筛选、统计、排序和显示
        /// </summary>
        public bool IsRepeat { get; set; }
        /// <summary>
        /// 算法坐标X
        /// </summary>
        public long X { get; set; }
        /// <summary>
        /// 算法坐标Y
        /// </summary>
        public long Y { get; set; }
        /// <summary>
        /// 距离上边沿的距离
        /// </summary>
        public double UpDis { get; set; }
        /// <summary>
        /// 距离下边沿的距离
        /// </summary>
        public double DownDis { get; set; }
        /// <summary>
        /// 距离左边沿的距离
        /// </summary>
        public double LeftDis { get; set; }
        /// <summary>
        /// 距离右边沿的距离
        /// </summary>
        public double RightDis { get; set; }
        /// <summary>
        /// 是否排序
        /// </summary>
        public bool IsSort { get; set; }
        /// <summary>
        /// 缺陷类型
        /// </summary>
        public int defectRegionID { get; set; }
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int defectDefectID { get; set; }
        /// <summary>
        /// 缺陷分数
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// 当前料号信息
        /// </summary>
        public ProductInfo CurrProduct { get; set; } = AppCfg.Cfg.CurrProduct;
        /// <summary>
        /// 灰度阈值
        /// </summary>
        public int GrayValue { get; set; } = 0;
        /// <summary>
        /// 标记的轮廓
        /// </summary>
        public HXLDCont MarkContour { get; set; } = null;

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Each HALCON-backed member is released and then, in most branches, its reference is
            // set to null. Lists are only walked when they hold items, so an empty Imgs,
            // RegionTrans, Flaws or MeaDatas list is left as an empty list rather than being
            // nulled.
            if (Imgs != null)
            {
                if (Imgs.Count > 0)
                {
                    // Disposes each channel image held for this small image; null slots are
                    // skipped, so a list with gaps is handled.
                    for (int i = 0; i < Imgs.Count; i++)
                    {
                        if (Imgs[i] != null)
                        {
                            Imgs[i].Dispose();
                            Imgs[i] = null;
                        }
                    }
                    // Clearing and then nulling the list means code that reads Imgs after Dispose
                    // sees null, not an empty list.
                    Imgs.Clear();
                    Imgs = null;
                }
            }
            // Rect is a single HRegion owned by this instance, released and nulled once.
            if (Rect != null)
            {
                Rect.Dispose();
                Rect = null;
            }
            // RegionTrans is a two-level list with one inner list per algorithm; every non-null
            // region in every inner list is disposed.
            if (RegionTrans != null)
            {
                if (RegionTrans.Count > 0)
                {
                    for (int i = 0; i < RegionTrans.Count; i++)
                    {
                        // Inner lists that are null or empty are skipped entirely, so an empty
                        // inner list stays in place until the outer Clear drops it.
                        if ((RegionTrans[i] != null) && (RegionTrans[i].Count > 0))
                        {
                            for (int j = 0; j < RegionTrans[i].Count; j++)
                            {
                                if (RegionTrans[i][j] != null)
                                {
                                    RegionTrans[i][j].Dispose();
                                    RegionTrans[i][j] = null;
                                }
                            }
                            RegionTrans[i].Clear();
                            RegionTrans[i] = null;
                        }
                    }
                    // The outer list is cleared only after every inner list was processed, so no
                    // region is dropped before its disposal.
                    RegionTrans.Clear();
                    RegionTrans = null;
                }
            }
            // FlawInfo.Dispose releases the Rows and Cols tuples that CalFeatures filled with the
            // region's pixel coordinates.
            if (Flaws != null)
            {
                if (Flaws.Count > 0)
                {
                    for (int i = 0; i < Flaws.Count; i++)
                    {
                        if (Flaws[i] != null)
                        {
                            Flaws[i].Dispose();
                            Flaws[i] = null;
                        }
                    }
                    Flaws.Clear();
                    Flaws = null;
                }
            }
            // Each MeaData entry is released through its own Dispose before the list is dropped.
            if (MeaDatas != null)
            {
                if (MeaDatas.Count > 0)
                {
                    for (int i = 0; i < MeaDatas.Count; i++)
                    {
                        if (MeaDatas[i] != null)
                        {
                            MeaDatas[i].Dispose();
                            MeaDatas[i] = null;
                        }
                    }
                    MeaDatas.Clear();
                    MeaDatas = null;
                }
            }
            // DefectLst holds plain ints, so it is only cleared and nulled; unlike the lists above
            // it has no null or Count check, so it must still be non-null when Dispose runs.
            DefectLst.Clear();
            DefectLst = null;
            // defectData is released through its own Dispose and then nulled.
            if (defectData != null)
            {
                defectData.Dispose();
                defectData = null;
            }

            // The null-conditional calls let Dispose run when no contour or match tuple was ever
            // assigned; MatchRows, MatchColumns and MatchAngle are disposed but keep their
            // references.
            MarkContour?.Dispose();
            MarkContour = null;
            MatchRows?.Dispose();
            MatchColumns?.Dispose();
            MatchAngle?.Dispose();
            // The match contours and the eroded regions are owned here as well.
            hMatchContours?.ForEach(c => c?.Dispose());
            // Each eroded region is disposed with null checks at both list levels; the lists
            // themselves are left populated.
            RegionTransEro?.ForEach(l => l?.ForEach(r => r?.Dispose()));
        }
        /// <summary>
        /// 根据缺陷等级排序，最小级缺陷的第一个作为最终缺陷类型和等级
        /// </summary>
        public void SortDefectLevel()
        {
            //先放OK的
            int curDefectID = CurrProduct.OKClassID();
            // AllDefectLevel is sorted in place by DefectLevelInfo.CompareTo, so index 0 holds a
            // lowest-level entry. Example: entries with LevelID 3, 1, 2 sort to 1, 2, 3, the
            // level-1 entry becomes DLInfo and its DefectID becomes defectID. List.Sort is not
            // stable, so when several entries share the lowest LevelID, which one lands first does
            // not follow insertion order.
            if (AllDefectLevel.Count > 0)
            {
                AllDefectLevel.Sort();
                DLInfo = AllDefectLevel[0];
                defectID = DLInfo.DefectID;
            }
            else
            {
                // With no level entries, DLInfo becomes a placeholder built from the OK class ID:
                // ID 1, LevelID 0, ChannelID 0, ReportID "0", FlawID 0. defectID is not written
                // here, so it keeps whatever it held, which is the OK class ID unless something
                // set it earlier.
                DLInfo = new DefectLevelInfo(1, curDefectID, 0, 0, "0", 0);
            }
        }
        /// <summary>
        /// 根据NGLevel排序，得到最小的级别作为最终缺陷类型
        /// </summary>
        /// <param name="reduce"></param>
        public void SortNGLevel(bool reduce = false)
        {
            // CurrProduct is the product reference taken from AppCfg.Cfg when this SmallInfo was
            // constructed, so class and level lookups here use that product even if the configured
            // one changes later.
            int curDefectID = CurrProduct.OKClassID();
            // A fresh list is built on each call and assigned to NLevels at the end, replacing any
            // earlier list instead of appending to it.
            List<int> ngLevels = new List<int>();
            // When DefectLst is empty the loop is skipped, NLevels becomes an empty list and
            // defectID becomes the OK class ID.
            if (DefectLst.Count > 0)
            {
                // Each listed defect ID is mapped to its class so that its NGLevel can be
                // collected; duplicate IDs, or different classes sharing a level, add that level
                // only once.
                foreach (int id in DefectLst)
                {
                    DefectClass des = CurrProduct.GetDefectByID(id);
                    if (des != null)
                    {
                        // With reduce set, the ID returned by ShuangBaoID is skipped so it cannot
                        // decide the result; every other ID is handled the same as without reduce.
                        if (reduce)
                        {
                            if (id == CurrProduct.ShuangBaoID()) continue;//排除双包（比如算法失败后手动）
                            else
                            {
                                if (!ngLevels.Contains(des.NGLevel)) ngLevels.Add(des.NGLevel);
                            }
                        }
                        else
                        {
                            if (!ngLevels.Contains(des.NGLevel)) ngLevels.Add(des.NGLevel);
                        }
                    }
                    else
                    {
                        // An ID with no matching class is logged and contributes no level, so it
                        // cannot affect the result.
                        AppLog.Error("未找到缺陷类型:" + id);
                    }
                }
                // Sorting ascending puts the smallest NGLevel first, and defectID becomes the ID
                // of the class that GetDefectByLevel returns for it. Example: DefectLst [5, 7, 5]
                // whose classes have NGLevel 2, 1, 2 gives ngLevels [2, 1], sorted to [1, 2], so
                // the class for level 1 is chosen.
                if (ngLevels.Count > 0)
                {
                    ngLevels.Sort();
                    curDefectID = CurrProduct.GetDefectByLevel(ngLevels[0]).ID;
                }
                else
                {
                    // Reached when every ID was unknown or skipped by reduce; the result falls
                    // back to the OK class.
                    curDefectID = CurrProduct.OKClassID();
                }
            }
            // NLevels ends up holding the distinct levels, sorted ascending whenever any were
            // found.
            NLevels = ngLevels;
            defectID = curDefectID;
        }
    }
    /// <summary>
    /// 缺陷等级信息
    /// </summary>
    public class DefectLevelInfo : IComparable<DefectLevelInfo>
    {
        /// <summary>
        /// 缺陷等级id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int DefectID { get; set; }
        /// <summary>
        /// 缺陷报表ID
        /// </summary>
        public string ReportID { get; set; }
        /// <summary>
        /// 级别ID
        /// </summary>
        public int LevelID { get; set; }
        /// <summary>
        /// 通道ID
        /// </summary>
        public int ChannelID { get; set; }
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int FlawID { get; set; }
        /// <summary>
        /// 缺陷等级ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="defectID"></param>
        /// <param name="levelID"></param>
        /// <param name="channelID"></param>
        /// <param name="reportID"></param>
        /// <param name="flawID"></param>
        public DefectLevelInfo(int id, int defectID, int levelID, int channelID, string reportID, int flawID)
        {
            // The parameter order is id, defectID, levelID, channelID, reportID, flawID, which
            // differs from the property declaration order, so positional calls such as the
            // placeholder in SortDefectLevel must follow it.
            ID = id;
            DefectID = defectID;
            LevelID = levelID;
            ChannelID = channelID;
            ReportID = reportID;
            FlawID = flawID;
        }
        /// <summary>
        /// 缺陷等级信息
        /// </summary>
        public DefectLevelInfo() { }
        /// <summary>
        /// 比较大小来决定顺序
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(DefectLevelInfo other)
        {
            // Orders by LevelID, ascending. A lower level sorts first, so after List.Sort the
            // entry with the smallest LevelID sits at index 0. The other fields play no part in
            // the order, and equal levels compare as equal.
            if (this.LevelID == other.LevelID) return 0;
            if (this.LevelID > other.LevelID)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// 矩形框内算法检测模块
    /// </summary>
    public class RegionDetectResult
    {
        /// <summary>
        /// 矩形框名称
        /// </summary>
        public string Name { get; set; } = "A";
        /// <summary>
        /// 矩形框ID
        /// </summary>
        public int ID { get; set; } = 0;
        /// <summary>
        /// 矩形框类型
        /// </summary>
        public int Type { get; set; } = 0;
        /// <summary>
        /// 点1
        /// </summary>
        public HPoint Point1 { get; set; } = new HPoint();
        /// <summary>
        /// 点2
        /// </summary>
        public HPoint Point2 { get; set; } = new HPoint();
        /// <summary>
        /// 点3
        /// </summary>
        public HPoint Point3 { get; set; } = new HPoint();
        /// <summary>
        /// 点4
        /// </summary>
        public HPoint Point4 { get; set; } = new HPoint();
        /// <summary>
        /// 点5
        /// </summary>
        public HPoint Point5 { get; set; } = new HPoint();
        /// <summary>
        /// 点6
        /// </summary>
        public HPoint Point6 { get; set; } = new HPoint();
        /// <summary>
        /// 点7
        /// </summary>
        public HPoint Point7 { get; set; } = new HPoint();
        /// <summary>
        /// 点8
        /// </summary>
        public HPoint Point8 { get; set; } = new HPoint();
        /// <summary>
        /// 角度
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// 角度1
        /// </summary>
        public double Angle1 { get; set; }
        /// <summary>
        /// 是否启用检测
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 是否需要AI的通道（给缺陷框用）
        /// </summary>
        public List<int> ChannelIDs { get; set; } = new List<int>();
        /// <summary>
        /// 是否需要AI检测（给缺陷框用）
        /// </summary>
        public bool NeedAI { get; set; } = false;
        /// <summary>
        /// 暂时用不到
        /// </summary>
        public int DefectID { get; set; } = 0;
        /// <summary>
        /// 模型ID（与算法一一对应关系，有浮高用的有面划伤用的，在配置表《算法》中配置好的）
        /// </summary>
        public int ModelID { get; set; }
    }

    /// <summary>
    /// 缺陷检测结果
    /// </summary>
    public class DefectResult : IDisposable
    {
        /// <summary>
        /// 检测区域
        /// </summary>
        public int Area { get; set; }
        /// <summary>
        /// 绝对行Row(相对于大图)
        /// </summary>
        public int GlobalRow1 { get; set; }
        /// <summary>
        /// 绝对列Column(相对于大图)
        /// </summary>
        public int GlobalColumn1 { get; set; }
        /// <summary>
        /// 绝对行Row2(相对于大图)（暂时用不到）
        /// </summary>
        public int GlobalRow2 { get; set; }
        /// <summary>
        /// 绝对列Column2(相对于大图)（暂时用不到）
        /// </summary>
        public int GlobalColumn2 { get; set; }
        /// <summary>
        /// 坐标行Row(相对于小图)
        /// </summary>
        public int Row1 { get; set; }
        /// <summary>
        /// 坐标列Column(相对于小图)
        /// </summary>
        public int Column1 { get; set; }
        /// <summary>
        /// 坐标行Row2(相对于小图)
        /// </summary>
        public int Row2 { get; set; }
        /// <summary>
        /// 坐标列Column2(相对于小图)
        /// </summary>
        public int Column2 { get; set; }
        /// <summary>
        /// 缺陷所在小图的图像通道
        /// </summary>
        public int ImgChannel { get; set; }
        /// <summary>
        /// 缺陷所在小图的区域（json序列化要忽略掉）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public HRegion Region { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Desc { get; set; }
        /// <summary>
        /// 缺陷ID
        /// </summary>
        public int DefectId { get; set; }

        /// <summary>
        /// 缺陷特征（json序列化要忽略掉）
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public FlawInfo FlawInfo { get; set; }

        /// <summary>
        /// 清除资源
        /// </summary>
        public void Dispose()
        {
            // Region and FlawInfo are the two members excluded from both System.Text.Json and
            // Newtonsoft serialization; they carry the HALCON data and are what Dispose releases.
            Region?.Dispose();
            FlawInfo?.Dispose();
        }
    }

    /// <summary>
    /// 定义点位
    /// </summary>
    public class HPoint
    {
        // X坐标，默认为-1
        public double X { get; set; } = -1;

        // Y坐标，默认为-1
        public double Y { get; set; } = -1;
    }
    /// <summary>
    /// 算法面积结果信息
    /// </summary>
    public class RegionTuple : IDisposable
    {
        /// <summary>
        /// 行
        /// </summary>
        public HTuple Rows { get; set; }
        /// <summary>
        /// 列
        /// </summary>
        public HTuple Cols { get; set; }
        /// <summary>
        /// 清除资源
        /// </summary>
        public void Dispose()
        {
            // Releases the row and column tuples; either may be null when only one was assigned.
            Rows?.Dispose();
            Cols?.Dispose();
        }
    }
    /// <summary>
    /// 缺陷特征
    /// </summary>
    public class FlawInfo : IDisposable
    {
        /// <summary>
        /// 图像通道，默认为1
        /// </summary>
        public int imgChannel = 1;
        /// <summary>
        /// 像素值行列坐标
        /// </summary>
        public HTuple Rows, Cols;
        /// <summary>
        /// 缺陷面积
        /// </summary>
        public double area = 0;
        /// <summary>
        /// 面积比
        /// </summary>
        public int area_rate = 0;
        /// <summary>
        /// 个数
        /// </summary>
        public int num = 0;
        /// <summary>
        /// 圆度
        /// </summary>
        public double circularity = 0;
        /// <summary>
        /// 宽
        /// </summary>
        public double width = 0;
        /// <summary>
        /// 高
        /// </summary>
        public double height = 0;
        /// <summary>
        /// 圆满度
        /// </summary>
        public double roundness = 0;
        /// <summary>
        /// 紧凑度
        /// </summary>
        public double compactness = 0;
        /// <summary>
        /// 孔洞数量
        /// </summary>
        public double holenum = 0;
        /// <summary>
        /// 孔洞面积
        /// </summary>
        public double holearea = 0;
        /// <summary>
        /// 凸度
        /// </summary>
        public double convexty = 0;
        /// <summary>
        /// 矩形度
        /// </summary>
        public double rectangularity = 0;
        /// <summary>
        /// 长度1
        /// </summary>
        public double rect2_len1 = 0;
        /// <summary>
        /// 长度2
        /// </summary>
        public double rect2_len2 = 0;
        /// <summary>
        /// 长宽比
        /// </summary>
        public double rect2_rate = 0;
        /// <summary>
        /// 缺陷类型ID
        /// </summary>
        public int defectID = 0;
        /// <summary>
        /// 缺陷序号ID
        /// </summary>
        public int defectIndex = 0;
        /// <summary>
        /// 缺陷区域ID
        /// </summary>
        public int regionID;
        /// <summary>
        /// 缺陷描述
        /// </summary>
        public string desc;
        /// <summary>
        /// 缺陷灰度值
        /// </summary>
        public double grayvalue;

        /// <summary>
        /// 缺陷连接长度
        /// </summary>
        public double connlength;

        /// <summary>
        /// 起点坐标
        /// </summary>
        public int row1;
        /// <summary>
        /// 起点坐标
        /// </summary>
        public int col1;
        /// <summary>
        /// 终点坐标
        /// </summary>
        public int row2;
        /// <summary>
        /// 终点坐标
        /// </summary>
        public int col2;

        /// <summary>
        /// 特征参数，凸度
        /// </summary>
        public double convexvalue = 0;

        /// <summary>
        /// 缺陷中心到轮廓中心的最大距离
        /// </summary>
        public double dis_dev = 0;

        /// <summary>
        /// 最小外接矩形的0degree与在0到90degree的边之间的角度
        /// </summary>
        public double dif_angle = 0;

        /// <summary>
        /// 最小外接矩形的角度 rect2_phi degree[-90 90]
        /// </summary>
        public double rect2_phi = -1000;
        /// <summary>
        /// 骨骼线 degree
        /// </summary>
        public double skeleton = 0;

        /// <summary>
        /// 输出信息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Area is shown rounded to a whole number and circularity to two decimals. The other
            // values are printed as stored, and after CalFeatures they are already rounded to two
            // decimals. area_rate is an int printed with a percent sign. Double.ToString uses the
            // current culture's number format.
            double areaL = Math.Round(area, 0);
            double rateL = area_rate;
            double circularityL = Math.Round(circularity, 2);
            return "面积：" + areaL.ToString() +
                   ",面积比例:" + rateL.ToString() + "%" +
                   ",个数:" + num.ToString() +
                   ",圆度:" + circularityL.ToString() +
                   ",宽:" + width.ToString() +
                   ",高:" + height.ToString() +
                   ",圆满度:" + roundness.ToString() +
                   ",紧密度:" + compactness.ToString() +
                   "空洞个数:" + holenum.ToString() +
                   ",空洞面积:" + holearea.ToString() +
                   ",凸度:" + convexty.ToString() +
                   ",矩形度:" + rectangularity.ToString() +
                   ",矩形长度:" + rect2_len1.ToString() +
                   ",矩形宽度:" + rect2_len2.ToString() +
                   ",长宽比:" + rect2_rate.ToString() +
                   ",灰度:" + grayvalue.ToString();
        }
        /// <summary>
        /// 计算缺陷特征
        /// </summary>
        /// <param name="hRegion"></param>
        public void CalFeatures(HRegion hRegion = null)
        {
            // A null region, or one that is not initialized, leaves every feature field and
            // Rows/Cols at their previous values; on a fresh instance this shows only as rect2_phi
            // still holding -1000.
            if (hRegion != null)
            {
                if (hRegion.IsInitialized())
                {
                    // Rows and Cols receive the coordinates of every pixel of the region; Dispose
                    // later releases them.
                    hRegion.GetRegionPoints(out Rows, out Cols);
                    // The tuple is built by indexed assignment, thirteen feature names at indices
                    // 0 to 12. The indices read from hv_Features below depend on this order, so
                    // adding or reordering names means shifting those reads too.
                    HTuple hv_FeatureArr = new HTuple();
                    hv_FeatureArr.Dispose();
                    hv_FeatureArr[0] = "area";
                    hv_FeatureArr[1] = "circularity";
                    hv_FeatureArr[2] = "width";
                    hv_FeatureArr[3] = "height";
                    hv_FeatureArr[4] = "roundness";
                    hv_FeatureArr[5] = "compactness";
                    hv_FeatureArr[6] = "convexity";
                    hv_FeatureArr[7] = "rectangularity";
                    hv_FeatureArr[8] = "rect2_len1";
                    hv_FeatureArr[9] = "rect2_len2";
                    hv_FeatureArr[10] = "holes_num";
                    hv_FeatureArr[11] = "area_holes";
                    hv_FeatureArr[12] = "dist_deviation";
                    // RegionFeatures computes all named features in one call; index 0 (area) is
                    // not read, because area comes from the Area property instead.
                    HTuple hv_Features = hRegion.RegionFeatures(hv_FeatureArr);
                    // TupleMax takes the largest area when the region object holds several
                    // regions; for example, areas 40 and 125 give 125.
                    area = Math.Round(hRegion.Area.TupleMax().D, 2);
                    circularity = Math.Round(hv_Features[1].D, 2);
                    width = Math.Round(hv_Features[2].D, 2);
                    height = Math.Round(hv_Features[3].D, 2);
                    roundness = Math.Round(hv_Features[4].D, 2);
                    compactness = Math.Round(hv_Features[5].D, 2);
                    convexty = Math.Round(hv_Features[6].D, 2);
                    rectangularity = Math.Round(hv_Features[7].D, 2);
                    rect2_len1 = Math.Round(hv_Features[8].D, 2);
                    rect2_len2 = Math.Round(hv_Features[9].D, 2);
                    // The ratio uses the already rounded half-lengths. HALCON's rect2_len1 is the
                    // larger half-length, so the value is at least 1 for a non-degenerate region;
                    // for example, 12.5 and 2.5 give 5. If rect2_len2 is 0, the double division
                    // yields infinity, or NaN when both are 0, instead of throwing.
                    rect2_rate = Math.Round(rect2_len1 / rect2_len2, 2);
                    holenum = Math.Round(hv_Features[10].D, 2);
                    holearea = Math.Round(hv_Features[11].D, 2);
                    dis_dev = Math.Round(hv_Features[12].D, 2);
                    // Only the orientation Phi, in radians, is kept; HALCON returns it within
                    // -pi/2 to pi/2.
                    hRegion.SmallestRectangle2(out double _, out double _, out double hv_Phi, out double _, out double _);
                    // Example: Phi of 30 degrees (0.5236 rad) gives 1.0472 rad, stored below as 60
                    // degrees; Phi of 0 gives 90 and Phi of plus or minus 90 gives 0, so dif_angle
                    // stays within 0 to 90.
                    double angle = 1.5707963267948966 - Math.Abs(hv_Phi);
                    HTuple hv_Tmp = new HTuple(angle);
                    // TupleDeg converts to degrees, and the resulting one-element tuple is
                    // converted implicitly to the double field.
                    dif_angle = hv_Tmp.TupleDeg();
                    // rect2_phi is Phi in degrees, within -90 to 90, replacing the -1000 default
                    // that marks features never computed.
                    rect2_phi = new HTuple(hv_Phi).TupleDeg().D;
                    // skeleton is the pixel count of the region's skeleton, read from the first
                    // element of its Area, roughly the centre-line length in pixels.
                    HRegion hRegionSkeleton = hRegion.Skeleton();
                    skeleton = hRegionSkeleton.Area[0].D;
                    // The skeleton region and the temporary tuples are created here and released
                    // before returning; Rows and Cols are kept.
                    hRegionSkeleton.Dispose();
                    hv_Features.Dispose();
                    hv_Tmp.Dispose();
                    hv_FeatureArr.Dispose();
                }
            }
        }

        /// <summary>
        /// 清除资源
        /// </summary>
        public void Dispose()
        {
            Rows?.Dispose();
            Cols?.Dispose();
        }
    }

    /// <summary>
    /// 缺陷特征（模块区域筛选之前）
    /// </summary>
    public class PreFlawInfo : IDisposable
    {
        /// <summary>
        /// 图像通道，默认为1
        /// </summary>
        public int imgChannel = 1;
        /// <summary>
        /// 像素值行列坐标
        /// </summary>
        public HTuple Rows, Cols;
        /// <summary>
        /// 缺陷面积
        /// </summary>
        public double area = 0;
        /// <summary>
        /// 面积比
        /// </summary>
        public int area_rate = 0;
        /// <summary>
        /// 个数
        /// </summary>
        public int num = 0;
        /// <summary>
        /// 圆度
        /// </summary>
        public double circularity = 0;
        /// <summary>
        /// 宽
        /// </summary>
        public double width = 0;
        /// <summary>
        /// 高
        /// </summary>
        public double height = 0;
        /// <summary>
        /// 圆满度
        /// </summary>
        public double roundness = 0;
        /// <summary>
        /// 紧凑度
        /// </summary>
        public double compactness = 0;
        /// <summary>
        /// 孔洞数量
        /// </summary>
        public double holenum = 0;
        /// <summary>
        /// 孔洞面积
        /// </summary>
        public double holearea = 0;
        /// <summary>
        /// 凸度
        /// </summary>
        public double convexty = 0;
        /// <summary>
        /// 矩形度
        /// </summary>
        public double rectangularity = 0;
        /// <summary>
        /// 长度1
        /// </summary>
        public double rect2_len1 = 0;
        /// <summary>
        /// 长度2
        /// </summary>
        public double rect2_len2 = 0;
        /// <summary>
        /// 长宽比
        /// </summary>
        public double rect2_rate = 0;
        /// <summary>
        /// 缺陷类型ID
        /// </summary>
        public int defectID = 0;
        /// <summary>
        /// 缺陷序号ID
        /// </summary>
        public int defectIndex = 0;
        /// <summary>
        /// 缺陷区域ID
        /// </summary>
        public int regionID;
        /// <summary>
        /// 缺陷描述
        /// </summary>
        public string desc;
        /// <summary>
        /// 缺陷灰度值
        /// </summary>
        public double grayvalue;

        /// <summary>
        /// 缺陷连接长度
        /// </summary>
        public double connlength;
        /// <summary>
        /// 特征参数，凸度
        /// </summary>
        public double convexvalue = 0;

        /// <summary>
        /// 缺陷中心到轮廓中心的最大距离
        /// </summary>
        public double dis_dev = 0;

        /// <summary>
        /// 最小外接矩形的0degree与在0到90degree的边之间的角度
        /// </summary>
        public double dif_angle = 0;

        /// <summary>
        /// 最小外接矩形的角度 rect2_phi degree[-90 90]
        /// </summary>
        public double rect2_phi = -1000;
        /// <summary>
        /// 骨骼线 degree
        /// </summary>
        public double skeleton = 0;
        /// <summary>
        /// 输出信息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the same formatting as FlawInfo.ToString: area rounded to a whole number,
            // circularity to two decimals, and the rest as stored.
            double areaL = Math.Round(area, 0);
            double rateL = area_rate;
            double circularityL = Math.Round(circularity, 2);
            return "面积：" + areaL.ToString() +
                   ",面积比例:" + rateL.ToString() + "%" +
                   ",个数:" + num.ToString() +
                   ",圆度:" + circularityL.ToString() +
                   ",宽:" + width.ToString() +
                   ",高:" + height.ToString() +
                   ",圆满度:" + roundness.ToString() +
                   ",紧密度:" + compactness.ToString() +
                   "空洞个数:" + holenum.ToString() +
                   ",空洞面积:" + holearea.ToString() +
                   ",凸度:" + convexty.ToString() +
                   ",矩形度:" + rectangularity.ToString() +
                   ",矩形长度:" + rect2_len1.ToString() +
                   ",矩形宽度:" + rect2_len2.ToString() +
                   ",长宽比:" + rect2_rate.ToString() +
                   ",灰度:" + grayvalue.ToString();
        }
        /// <summary>
        /// 计算缺陷特征
        /// </summary>
        /// <param name="hRegion"></param>
        public void CalFeatures(HRegion hRegion = null)
        {
            // Computes the same features by the same steps as FlawInfo.CalFeatures; a null or
            // uninitialized region leaves all fields unchanged.
            if (hRegion != null)
            {
                if (hRegion.IsInitialized())
                {
                    hRegion.GetRegionPoints(out Rows, out Cols);
                    HTuple hv_FeatureArr = new HTuple();
                    hv_FeatureArr.Dispose();
                    // The feature names at indices 0 to 12 must stay aligned with the hv_Features
                    // reads below.
                    hv_FeatureArr[0] = "area";
                    hv_FeatureArr[1] = "circularity";
                    hv_FeatureArr[2] = "width";
                    hv_FeatureArr[3] = "height";
                    hv_FeatureArr[4] = "roundness";
                    hv_FeatureArr[5] = "compactness";
                    hv_FeatureArr[6] = "convexity";
                    hv_FeatureArr[7] = "rectangularity";
                    hv_FeatureArr[8] = "rect2_len1";
                    hv_FeatureArr[9] = "rect2_len2";
                    hv_FeatureArr[10] = "holes_num";
                    hv_FeatureArr[11] = "area_holes";
                    hv_FeatureArr[12] = "dist_deviation";
                    HTuple hv_Features = hRegion.RegionFeatures(hv_FeatureArr);
                    // Takes the largest area among the regions in the object, as in FlawInfo.
                    area = Math.Round(hRegion.Area.TupleMax().D, 2);
                    circularity = Math.Round(hv_Features[1].D, 2);
                    width = Math.Round(hv_Features[2].D, 2);
                    height = Math.Round(hv_Features[3].D, 2);
                    roundness = Math.Round(hv_Features[4].D, 2);
                    compactness = Math.Round(hv_Features[5].D, 2);
                    convexty = Math.Round(hv_Features[6].D, 2);
                    rectangularity = Math.Round(hv_Features[7].D, 2);
                    rect2_len1 = Math.Round(hv_Features[8].D, 2);
                    rect2_len2 = Math.Round(hv_Features[9].D, 2);
                    // Half-length ratio of the rounded values; a zero rect2_len2 yields infinity,
                    // or NaN when both are 0.
                    rect2_rate = Math.Round(rect2_len1 / rect2_len2, 2);
                    holenum = Math.Round(hv_Features[10].D, 2);
                    holearea = Math.Round(hv_Features[11].D, 2);
                    dis_dev = Math.Round(hv_Features[12].D, 2);
                    hRegion.SmallestRectangle2(out double _, out double _, out double hv_Phi, out double _, out double _);
                    // Complement of the absolute Phi; for example, Phi of -45 degrees gives 45
                    // degrees for dif_angle.
                    double angle = 1.5707963267948966 - Math.Abs(hv_Phi);
                    HTuple hv_Tmp = new HTuple(angle);
                    dif_angle = hv_Tmp.TupleDeg();
                    rect2_phi = new HTuple(hv_Phi).TupleDeg().D;
                    HRegion hRegionSkeleton = hRegion.Skeleton();
                    // Skeleton pixel count, taken from the first Area element.
                    skeleton = hRegionSkeleton.Area[0].D;
                    // Temporaries are released; Rows and Cols stay with the instance until
                    // Dispose.
                    hRegionSkeleton.Dispose();
                    hv_Features.Dispose();
                    hv_FeatureArr.Dispose();
                    hv_Tmp.Dispose();
                }
            }
        }

        /// <summary>
        /// 清除资源
        /// </summary>
        public void Dispose()
        {
            // Releases the pixel coordinate tuples filled by CalFeatures; they are null when
            // CalFeatures never ran on a valid region.
            Rows?.Dispose();
            Cols?.Dispose();
        }
    }

    /// <summary>
    /// 变形信息
    /// </summary>
    public class DeformInfo : IDisposable
    {
        /// <summary>
        /// 检测区域行坐标
        /// </summary>
        public double Row = 0;
        /// <summary>
        /// 检测区域列坐标
        /// </summary>
        public double Col = 0;
        /// <summary>
        /// 检测区域角度
        /// </summary>
        public double Angle = 0;
        /// <summary>
        /// 形状模板
        /// </summary>
        public HShapeModel shape;
        /// <summary>
        /// 变形轮廓
        /// </summary>
        public HXLDCont deformedContour;
        /// <summary>
        /// 清除资源
        /// </summary>
        public void Dispose()
        {
            // The shape model and the deformed contour are the HALCON objects owned here; Row, Col
            // and Angle are plain values that need no release.
            if (shape != null)
                shape.Dispose();
            if (deformedContour != null)
            {
                deformedContour.Dispose();
            }
        }
    }

    /// <summary>
    /// Groups HALCON regions and images under int keys and releases all of them in Dispose.
    /// </summary>
    public class ParamFile : IDisposable
    {
        /// <summary>
        /// Each key maps to a list of region lists, which Dispose walks two levels deep.
        /// </summary>
        public Dictionary<int, List<List<HRegion>>> Regions;
        /// <summary>
        /// Each key maps to a list of images.
        /// </summary>
        public Dictionary<int, List<HImage>> FieleImages;
        /// <summary>
        /// 颗粒区域
        /// </summary>
        public Dictionary<int, HRegion> ParticleRegions;

        /// <summary>
        /// All three dictionaries start empty, so callers can add entries without null checks.
        /// </summary>
        public ParamFile()
        {
            Regions = new Dictionary<int, List<List<HRegion>>>();
            FieleImages = new Dictionary<int, List<HImage>>();
            ParticleRegions = new Dictionary<int, HRegion>();
        }
        public void Dispose()
        {
            // Regions is walked only when it has entries. After each region is disposed, its slot
            // and the list entry are nulled and each list is cleared; then the dictionary itself
            // is cleared and set to null.
            if (Regions != null)
            {
                if (Regions.Count > 0)
                {
                    foreach (var item in Regions.Values)
                    {
                        for (int i = 0; i < item.Count; i++)
                        {
                            if (item[i] != null)
                            {
                                for (int j = 0; j < item[i].Count; j++)
                                {
                                    if (item[i][j] != null)
                                    {
                                        item[i][j].Dispose();
                                        item[i][j] = null;
                                    }
                                }
                            }
                            // The slot is nulled whether or not it held a list.
                            item[i] = null;
                        }
                        item.Clear();
                    }
                    Regions.Clear();
                    Regions = null;
                }
            }
            // Each particle region is disposed; the dictionary keeps its now-disposed entries.
            if (ParticleRegions != null)
            {
                if (ParticleRegions.Count > 0)
                {
                    foreach (var item in ParticleRegions.Values)
                    {
                        item?.Dispose();
                    }
                }
            }
            // The field images of each position are released too.
            if (FieleImages != null)
            {
                // Each image list may be null, and each image in it may be null; both cases are
                // skipped, and the lists and dictionary keep their entries.
                foreach (var imgs in FieleImages.Values)
                {
                    imgs?.ForEach(img => img?.Dispose());
                }
            }

        }
    }
    /// <summary>
    /// 时间统计类
    /// </summary>
    public class TimeCount
    {
        /// <summary>
        /// Start point in seconds from HSystem.CountSeconds; only differences between two readings
        /// are meaningful.
        /// </summary>
        private double _startTime;

        /// <summary>
        /// 计时器
        /// </summary>
        public TimeCount()
        {
            // Calling Reset here makes timing start at construction, so GetTime works without an
            // explicit Reset.
            Reset();
        }

        /// <summary>
        /// 重置计时器用于重置计时起点
        /// </summary>
        public void Reset()
        {
            // Later GetTime calls measure from this point.
            _startTime = HSystem.CountSeconds();
        }

        /// <summary>
        /// 从上次计时开始经过的时间本函数不会重置计时器
        /// </summary>
        /// <returns></returns>
        public double GetTime()
        {
            // Elapsed seconds are converted to milliseconds and rounded to one decimal. Example:
            // start 10.5 and now 10.73218 give 232.18 ms, returned as 232.2. The start is not
            // moved, so repeated calls give growing totals since the last Reset.
            double currentCount = HSystem.CountSeconds();
            return Math.Round((currentCount - _startTime) * 1000, 1);
        }
    }
}

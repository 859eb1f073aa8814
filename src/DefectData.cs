/*
 * Holds one wafer inspection result: three HALCON regions, measured width, height and area,
 * identifiers, flaw lists, measurement data and classification results. The constructor gives
 * every field a defined start: regions and flawInfo are null, the three lists and meaData are new,
 * and the numbers are zero. Dispose releases the regions and every flaw and pre-flaw entry and
 * sets each to null, so a later call finds nothing left to release. ToString builds a one-line
 * summary for logs.
 */
using System;
using System.Collections.Generic;
using HalconDotNet;


namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 晶圆算法检测结果
    /// </summary>
    public class DefectData : IDisposable
    {
        /// <summary>
        /// 缺陷原始区域
        /// </summary>
        public HRegion TransRegion;
        /// <summary>
        /// 腐蚀后缺陷区域
        /// </summary>
        public HRegion TransRegionEro;
        /// <summary>
        /// 缺陷区域
        /// </summary>
        public HRegion DefectRegion;
        /// <summary>
        /// 缺陷数量
        /// </summary>
        public int DefectCount;//缺陷数量
        /// <summary>
        /// 处理时间
        /// </summary>
        public double ProcTime;
        /// <summary>
        /// 是否发现缺陷
        /// </summary>
        public bool Found;


        /// <summary>
        /// 宽（um）
        /// </summary>
        public double width;
        /// <summary>
        /// 长（um）
        /// </summary>
        public double height;
        /// <summary>
        /// 面积（um）
        /// </summary>
        public double area;
        public int regionID;
        public int defectID;
        public string funtype;
        public int imgchannel;

        /// <summary>
        /// Dispose releases this object and sets the field to null, separately from the entries of
        /// flawInfos.
        /// </summary>
        public FlawInfo flawInfo; //当前缺陷信息

        /// <summary>
        /// Dispose disposes each non-null entry and leaves null in its slot, so Count does not
        /// change; preFlawInfos is handled the same way.
        /// </summary>
        public List<FlawInfo> flawInfos; //当前缺陷信息集合

        public List<PreFlawInfo> preFlawInfos;// 晶圆内预判断结果

        public MeaData meaData;//neo数据
        /// <summary>
        /// 真实像素
        /// </summary>
        public double RealValue;
        /// <summary>
        /// 设置亮度
        /// </summary>
        public double PixelValue;
        /// <summary>
        /// 缺陷分类结果
        /// </summary>
        public List<DefectResult> defectResults;
        /// <summary>
        /// The lists and meaData are created here so callers can add to them at once; regions and
        /// flawInfo start as null, which Dispose allows for.
        /// </summary>
        public DefectData()
        {

            TransRegion = null;
            TransRegionEro = null;
            DefectRegion = null;

            DefectCount = 0;
            ProcTime = 0;
            Found = false;
            width = 0;
            height = 0;
            area = 0;

            regionID = 0;
            defectID = 0;
            funtype = "";
            imgchannel = 0;
            flawInfo = null;
            flawInfos = new List<FlawInfo>();
            preFlawInfos = new List<PreFlawInfo>();
            defectResults = new List<DefectResult>();

            meaData = new MeaData();
            RealValue = 0;
            PixelValue = 0;


        }

        /// <summary>
        /// Each region is disposed and then set to null, so a second Dispose call releases nothing.
        /// defectResults and meaData are not released here.
        /// </summary>
        public void Dispose()
        {
            if (TransRegion != null)
            {
                TransRegion.Dispose();
                TransRegion = null;
            }

            if (TransRegionEro != null)
            {
                TransRegionEro.Dispose();
                TransRegionEro = null;
            }

            if (DefectRegion != null)
            {
                DefectRegion.Dispose();
                DefectRegion = null;
            }

            if (flawInfo != null)
            {
                flawInfo.Dispose();
                flawInfo = null;
            }
            // Null slots are skipped, so a partly filled list, or one already emptied by an
            // earlier Dispose, passes through without error.
            if (flawInfos!=null&&flawInfos.Count>0)
            {
                for(int i=0;i<flawInfos.Count;i++)
                {
                    if(flawInfos[i]!=null)
                    {
                        flawInfos[i].Dispose();
                        flawInfos[i] = null;
                    }
                }
            }
            if (preFlawInfos != null && preFlawInfos.Count > 0)
            {
                for (int i = 0; i < preFlawInfos.Count; i++)
                {
                    if (preFlawInfos[i] != null)
                    {
                        preFlawInfos[i].Dispose();
                        preFlawInfos[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// The channel and region parts have no comma between them: for imgchannel 1, regionID 2
        /// and defectID 3 the text starts "通道:1区域:2,缺陷:3". area is printed under the label 特征值.
        /// </summary>
        public override string ToString()
        {
            return "通道:" + imgchannel.ToString() +
                            "区域:" + regionID.ToString() + ",缺陷:" + defectID.ToString() +
                            ",方法:" + funtype +
                            ",特征值:" + area.ToString() +
                            ",宽:" + width.ToString() +
                            ",高:" + height.ToString();
        }

    }
}

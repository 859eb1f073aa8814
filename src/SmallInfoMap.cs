/*
 * Describes one row of small pieces cut from a large image at a pick position, together with the
 * images, regions and models used to check them. The parameterised constructor loads the
 * position's region lists from a ParamFile and reads the chip shape model and per-channel model
 * contours from the product's position folder, filling per-channel timing and offset lists.
 * ProcSmall checks that the pieces, title, product, images and shape models are present and sets
 * ProcDone. Dispose releases the images, models, pieces and deformations the map holds. TransInfo
 * and MeaData hold pose and measurement values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Sense.Algorithm.Silicon;
using HalconDotNet;
using System.Xml.Serialization;
namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 小料信息
    /// </summary>
    public class SmallInfoMap : IDisposable
    {
        /// <summary>
        /// 小料队列位置
        /// </summary>
        public InspectPos Pos { get; set; } = InspectPos.Pos1;
        /// <summary>
        /// 小料队列信息
        /// </summary>
        public List<SmallInfo> SmallInfos { get; set; } = new List<SmallInfo>();
        /// <summary>
        /// 厂区标题
        /// </summary>
        public string WaferTitle { get; set; } = "";
        /// <summary>
        /// Each map creates its own detector.
        /// </summary>
        public DefectTool _TDefect = new DefectTool();
        /// <summary>
        /// 小料队列携带的通道图片列表
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// 小料队列携带的通道和空间图片列表
        /// </summary>
        public List<List<HImage>> SpaceImgs { get; set; } = new List<List<HImage>>();
        /// <summary>
        /// 处理用时
        /// </summary>
        public int ProcTime { get; set; } = 0;

        /// <summary>
        /// 处理是否完成
        /// </summary>
        public bool ProcDone { get; set; } = false;


        /// <summary>
        /// Nested deformation lists; Dispose releases every entry and drops both levels.
        /// </summary>
        public List<System.Collections.Generic.List<DeformInfo>> Deforms;

        /// <summary>
        /// 灰度图
        /// </summary>
        public HImage ImgEmp { get; set; }
        /// <summary>
        /// 输入的RegionStr
        /// </summary>
        private List<string> regionFiles;
        /// <summary>
        /// 区域列表
        /// </summary>
        private List<HRegion> hRegions;
        /// <summary>
        /// 区域列表
        /// </summary>
        private List<List<HRegion>> hMulRegions;
        /// <summary>
        /// 模板列表
        /// </summary>
        private List<HShapeModel> hModels;
        /// <summary>
        /// 模板数组列表
        /// </summary>
        private List<HTuple> hShapesModels;
        /// <summary>
        /// 模板轮廓线
        /// </summary>
        private List<HXLDCont> ModelContours;
        private HOCRMlp OcrMlp;//MLP分类器
        private List<List<List<HShapeModel>>> MatchRegionModels;//芯片区域各通道对应的模板
        /// <summary>
        /// 区域处理时间
        /// </summary>
        public List<List<double>> RegionTime { get; set; } = new List<List<double>>();
        /// <summary>
        /// 寻找芯片轮廓(芯片查找模板)，用来偏移
        /// </summary>
        public HShapeModel ChipModel;
        /// <summary>
        /// 行偏移数据
        /// </summary>
        public List<double> RowOffset { get; set; } = new List<double>();
        /// <summary>
        /// 列偏移数据
        /// </summary>
        public List<double> ColOffset { get; set; } = new List<double>();
        /// <summary>
        /// 角度偏移数据
        /// </summary>
        public List<double> AngleOffset { get; set; } = new List<double>();
        private List<List<HShapeModel[][]>> OffsetModels { get; set; }

        /// <summary>
        /// 关键标题
        /// </summary>
        public string CmdIndex { get; set; }
        /// <summary>
        /// 流道号
        /// </summary>
        public int BigIndex { get; set; }
        /// <summary>
        /// 所在行索引
        /// </summary>
        public int RowIndex { get; set; }
        /// <summary>
        /// 料盘信息
        /// </summary>
        public ProductInfo CurrProduct { get; set; }

        /// <summary>
        /// ProcSmall creates this empty only when the position's IsReduceSave is set and leaves it
        /// null otherwise; Dispose releases it.
        /// </summary>
        public HRegion ReduceRegion;

        public HClassMlp ClassifyMlp { get; set; }

        /// <summary>
        /// Region lists come from paramFile.Regions keyed by the position number. Without that key
        /// hMulRegions stays null and the channel loop below throws, so the file needs regions for
        /// this position whenever ChannelCount is above zero.
        /// </summary>
        public SmallInfoMap(string cmdIndex, string waferTitle, ProductInfo currProduct, ParamFile paramFile, InspectPos pos)
        {
            CmdIndex = cmdIndex;
            WaferTitle = waferTitle;
            CurrProduct = currProduct;
            regionFiles = new List<string>();

            Pos = pos;
            if (paramFile.Regions.ContainsKey((int)Pos))
                hMulRegions = paramFile.Regions[(int)Pos];

            // The chip model path is built from the product id and position, so product 7 at
            // position 2 reads 7/Pos2/chip.shm relative to the working directory. Without that
            // file ChipModel stays null.
            if (File.Exists(CurrProduct.id.ToString() + "/Pos" + ((int)pos).ToString() + @"/chip.shm"))
            {
                ChipModel = new HShapeModel();
                ChipModel.ReadShapeModel(CurrProduct.id.ToString() + "/Pos" + ((int)pos).ToString() + @"/chip.shm");
            }

            string objPath = currProduct.id.ToString() + "/Pos" + ((int)Pos).ToString() + "/";
            ModelContours = new List<HXLDCont>();
            // One entry per channel is added to each list, keeping RegionTime, ModelContours and
            // the three offset lists indexed by channel. RegionTime gets a zero for each region of
            // that channel.
            for (int i = 0; i < currProduct.GetPos((int)Pos).ChannelCount; i++)
            {
                List<double> timeLst = new List<double>();

                for (int j = 0; j < hMulRegions[i].Count; j++)
                {
                    timeLst.Add(0);
                }
                RegionTime.Add(timeLst);

                HXLDCont modelCont = new HXLDCont();
                if (File.Exists(objPath + "model_contour_" + i.ToString() + ".hobj"))
                {
                    modelCont.ReadObject(objPath + "model_contour_" + i.ToString() + ".hobj");
                    ModelContours.Add(modelCont);
                }
                else
                {
                    // A null placeholder keeps later contours at their channel index when a
                    // contour file is missing.
                    ModelContours.Add(null);
                }
                RowOffset.Add(0);
                ColOffset.Add(0);
                AngleOffset.Add(0);
            }
        }
        /// <summary>
        /// Leaves CurrProduct, the region lists and the models unset, so ProcSmall needs
        /// CurrProduct assigned before it runs.
        /// </summary>
        public SmallInfoMap()
        {

        }
        /// <summary>
        /// 释放内存
        /// </summary>
        public void Dispose()
        {
            // SmallInfos, Deforms and ReduceRegion end up null, while SpaceImgs and Imgs are
            // emptied but kept as lists.
            if (regionFiles != null)
            {
                regionFiles.Clear();
                regionFiles = null;
            }


            if (SpaceImgs != null && SpaceImgs.Count > 0)
            {
                for (int i = 0; i < SpaceImgs.Count; i++)
                {
                    if (SpaceImgs[i] != null && SpaceImgs.Count > 0)
                    {
                        for (int j = 0; j < SpaceImgs[i].Count; j++)
                        {
                            SpaceImgs[i][j]?.Dispose();
                            SpaceImgs[i][j] = null;
                        }
                        SpaceImgs[i].Clear();
                    }
                }
                SpaceImgs.Clear();
            }
            // The channel images, the gray image and the chip model and contours loaded from the
            // position folder are owned by the map as well.
            Imgs?.ForEach(img => img?.Dispose());
            Imgs?.Clear();
            ImgEmp?.Dispose();
            ImgEmp = null;
            ChipModel?.Dispose();
            ChipModel = null;
            ModelContours?.ForEach(c => c?.Dispose());

            if (SmallInfos != null && SmallInfos.Count > 0)
            {
                for (int i = 0; i < SmallInfos.Count; i++)
                {
                    if (SmallInfos[i] != null)
                    {
                        SmallInfos[i].Dispose();
                        SmallInfos[i] = null;
                    }
                }
                SmallInfos.Clear();
                SmallInfos = null;
            }

            if (Deforms != null)
            {
                for (int i = 0; i < Deforms.Count; i++)
                {
                    if (Deforms[i] != null)
                    {
                        for (int j = 0; j < Deforms[i].Count; j++)
                        {
                            if (Deforms[i][j] != null)
                            {
                                Deforms[i][j].Dispose();
                                Deforms[i][j] = null;
                            }
                        }
                        Deforms[i].Clear();
                        Deforms[i] = null;
                    }
                }
                Deforms.Clear();
                Deforms = null;
            }

            if (ReduceRegion != null)
            {
                ReduceRegion.Dispose();
            }

            ReduceRegion = null;
        }
        /// <summary>
        /// 小料处理
        /// </summary>
        public void ProcSmall()
        {
            // Only tk is read afterwards; it times the checks below for ProcTime.
            TimeCount tk = new TimeCount();
            tk.Reset();

            TimeCount tk1 = new TimeCount();
            tk1.Reset();

            TimeCount tk2 = new TimeCount();
            tk2.Reset();

            // ReduceRegion is replaced on each call and is null unless the position asks for
            // IsReduceSave.
            ReduceRegion = null;
            if (CurrProduct.GetPos((int)Pos).IsReduceSave)
            {
                ReduceRegion = new HRegion();
                ReduceRegion.GenEmptyRegion();
            }

            bool modelAvai = false;
            int modelCount = 0;
            // MulShapeModel chooses which model list must exist, and that list must have more than
            // zero entries for processing to count as done.
            if (CurrProduct.GetPos((int)Pos).MulShapeModel)
            {
                modelAvai = hShapesModels != null;
                if (modelAvai)
                    modelCount = hShapesModels.Count;
            }
            else
            {
                modelAvai = hModels != null;
                if (modelAvai)
                    modelCount = hModels.Count;
            }

            // ProcDone becomes true only if every input is present; otherwise an error is logged
            // and ProcDone keeps its earlier value.
            if (SmallInfos.Count > 0 && WaferTitle != "" && CurrProduct != null && Imgs != null
                && Imgs.Count > 0 && modelAvai != false && modelCount > 0)
            {
                ProcDone = true;
            }
            else
            {
                AppLog.Error("小料队列信息错误！");
            }

            ProcTime = (int)tk.GetTime();
            tk = null;
        }

        /// <summary>
        /// Collects the distinct imgSpace values of enabled FFT checks in first-seen order; enabled
        /// spaces 2, 3 and 2 give [2, 3]. Disabled entries are ignored, and an empty input gives an
        /// empty list.
        /// </summary>
        private List<int> GetFFT(List<ChannelDefectInfo> regions)
        {
            List<int> channels = new List<int>();
            foreach (var item in regions)
            {
                if (item.FFTDefect.enabled)
                {
                    if (!channels.Contains((int)item.FFTDefect.imgSpace))
                    {
                        channels.Add((int)item.FFTDefect.imgSpace);
                    }
                }
            }
            return channels;
        }
    }

    /// <summary>
    /// 小料的整体偏移量
    /// </summary>
    public class TransInfo
    {
        /// <summary>
        /// 模板原始中心点行位置
        /// </summary>
        public double ModelRow;
        /// <summary>
        /// 模板原始中心点列位置
        /// </summary>
        public double ModelCol;
        /// <summary>
        /// 模板原始中心点角度
        /// </summary>
        public double ModelAngle;

        /// <summary>
        /// 匹配点中心点行位置
        /// </summary>
        public double MatchRow;
        /// <summary>
        /// 匹配点中心点列位置
        /// </summary>
        public double MatchCol;
        /// <summary>
        /// 匹配点中心点角度
        /// </summary>
        public double MatchAngle;
    }
    /// <summary>
    /// 具体测量信息
    /// </summary>
    public class MeaData : IDisposable
    {
        /// <summary>
        /// 熔斩测量坐标集合
        /// </summary>
        public List<HObject> hObjects = new List<HObject>();
        /// <summary>
        /// 像素值
        /// </summary>
        public double PixelValue;
        /// <summary>
        /// 实际值
        /// </summary>
        public double RealValue;
        /// <summary>
        /// 定位结果行位置
        /// </summary>
        public double Row;
        /// <summary>
        /// 定位结果列位置
        /// </summary>
        public double Col;
        /// <summary>
        /// 熔斩测量（判定依据） 
        /// 电壁测量（显示颜色）
        /// </summary>
        public string Color;

        /// <summary>
        /// Disposes each stored object and empties the list but keeps the list itself, so the
        /// instance can be filled again.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < hObjects.Count; i++)
            {
                hObjects[i]?.Dispose();
                hObjects[i] = null;
            }
            hObjects.Clear();
        }
    }
}

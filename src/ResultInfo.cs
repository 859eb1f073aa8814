/*
 * Holds everything produced for one large image at one pick position: channel images and their
 * transformed space images, blob defects, particles, AI detections, and the small pieces found in
 * it, each row of pieces held in a SmallInfoMap. ProcResult needs CurrProduct, Pos, Imgs and
 * SpaceImgs filled first. It rebuilds DefectResults and ParticleResults from the position's
 * per-channel settings through DefectTool. GetSendStr turns the piece maps, optionally relabelled
 * by overlapping AI detections, into a text record, while GetBigResult, GetAIDetects and
 * GetParticleStr expose the results in other forms. Dispose releases the HALCON images, regions
 * and nested results the instance holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sense.Algorithm.Silicon;
using HalconDotNet;
using OpenCvSharp;
using Sense.Common.TcpClientBase;
using System.Net.Sockets;
using Sense.Common.Config;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// Dispose releases the native HALCON objects held in Imgs, field_images, SpaceImgs,
    /// SmallsByRow, SegResults and ParticleRegion, so it should run once the result is no longer
    /// needed.
    /// </summary>
    public class ResultInfo : IDisposable
    {
        /// <summary>
        /// 流道ID
        /// </summary>
        public int BigIndex { get; set; }
        /// <summary>
        /// 流道号/加工轮次
        /// </summary>
        public int SegIndex { get; set; }
        /// <summary>
        /// 保留
        /// </summary>
        public string KeyTitle { get; set; }
        /// <summary>
        /// 图片序号
        /// </summary>
        public string CmdIndex { get; set; }

        //缺陷结果
        public List<DefectResult> DefectResults = new List<DefectResult>();
        //颗粒结果
        public List<ParticleResult> ParticleResults = new List<ParticleResult>();
        /// <summary>
        /// WaferId（返图名）
        /// </summary>
        public string WaferTitle { get; set; }
        /// <summary>
        /// 行索引（Y）
        /// </summary>
        public int GlobalRow { get; set; }
        /// <summary>
        /// 列索引（X）
        /// </summary>
        public int GlobalColumn { get; set; }
        /// <summary>
        /// 是否显示结果
        /// </summary>
        public bool needShow { get; set; } = false;
        /// <summary>
        /// 图渡中使用的料盘信息
        /// </summary>
        public ProductInfo CurrProduct { get; set; } = null;

        /// <summary>
        /// 流程图片列表
        /// </summary>
        public List<HImage> field_images;
        /// <summary>
        /// 流程图片列表通道
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();
        /// <summary>
        /// 流程图片列表通道和空间
        /// </summary>
        public List<List<HImage>> SpaceImgs { get; set; } = new List<List<HImage>>();
        /// <summary>
        /// 处理大图时长
        /// </summary>
        public int ProcTime { get; set; } = 0;
        /// <summary>
        /// 寻找大图信息时长
        /// </summary>
        public int FindTime { get; set; } = 0;
        /// <summary>
        /// 3*3共9个小料
        /// </summary>
        public Dictionary<int, SmallInfoMap> SmallsByRow { get; set; }
        /// <summary>
        /// AI结果
        /// </summary>
        public AIResult airesult{ get; set; }

        /// <summary>
        /// 取片位置
        /// </summary>
        public InspectPos Pos { get; set; } = InspectPos.Pos1;
        /// <summary>
        /// 图片文件
        /// </summary>
        public List<string> ImgFiles { get; set; } = new List<string>();
        /// <summary>
        /// 子料区域数据
        /// </summary>
        public List<ResultInfo> SegResults { get; set; } = new List<ResultInfo>();

        /// <summary>
        /// Raw AI boxes in image pixels. GetSendStr sets is_merge on each box it assigns to a
        /// piece. Because the flag stays on these objects, a second GetSendStr call skips
        /// detections merged by the first.
        /// </summary>
        public List<AIDetectInfo> AIDetects { get; set; } = new List<AIDetectInfo>();

        /// <summary>
        /// 是否处理完成
        /// </summary>
        public List<bool> SegProcDone { get; set; } = new List<bool>();
        /// <summary>
        /// 处理完成的子料区域个数
        /// </summary>
        public int SegProcDoneCount { get; set; } = 0;
        /// <summary>
        /// 大图处理完成
        /// </summary>
        public bool ProcDone { get; set; } = false;
        /// <summary>
        /// 时间统计
        /// </summary>
        public TimeCount tk { get; set; } = new TimeCount();
        /// <summary>
        /// 处理次数
        /// </summary>
        public int ProcCount { get; set; } = 0;

        /// <summary>
        /// One detector instance is reused for every channel and every check in ProcResult.
        /// </summary>
        private DefectTool _TDefect = new DefectTool();

        /// <summary>
        /// 处理结果数据
        /// </summary>
        public void ProcResult()
        {
            // Any exception, such as an index past the end of Imgs or SpaceImgs, is logged and
            // swallowed, so results added before the failure remain.
            try
            {
                // Pos is cast to the position index the product uses. If the product has no
                // settings for it, nothing is recomputed and the previous DefectResults stay as
                // they were.
                PositionInfo pos = CurrProduct.GetPos((int)Pos);

                if (pos != null)
                {
                    // Earlier defects are released and removed first, so repeated calls replace
                    // the list rather than adding to it.
                    foreach (var info in DefectResults)
                    {
                        info.Dispose();
                    }

                    DefectResults.Clear();
                    // These working objects are created once, and each is disposed right before it
                    // is reassigned. Each channel pass therefore frees the previous pass's native
                    // memory, and the block after the loop releases the last one.
                    HRegion region = new HRegion();
                    HRegion segRegion = new HRegion();
                    HRegion outRegion = new HRegion();
                    HRegion connectedRegions = new HRegion();
                    HRegion largestRegion = new HRegion();
                    HRegion selectedRegion = new HRegion();
                    HRegion differenceRegion = new HRegion();
                    HImage imgReduce = new HImage();
                    HImage findImage = null;

                    // Channels without a matching MulRegions entry are skipped, so a ChannelCount
                    // larger than the configured list only checks the first MulRegions.Count
                    // channels.
                    for (int i = 0; i < pos.ChannelCount; i++)
                    {
                        if (pos.MulRegions.Count > i)
                        {
                            ChannelDefectInfo channel = pos.MulRegions[i];

                            region.Dispose();
                            // Pixels between CheckThreDown and CheckThreUp form the part mask.
                            // Closing and then opening with radius 6.5 fills small holes and drops
                            // small specks before the mask is split into connected pieces.
                            region = Imgs[i].Threshold(channel.CheckThreDown, channel.CheckThreUp);
                            segRegion.Dispose();
                            segRegion = region.ClosingCircle(6.5);
                            outRegion.Dispose();
                            outRegion = segRegion.OpeningCircle(6.5);

                            connectedRegions.Dispose();
                            connectedRegions = outRegion.Connection();
                            largestRegion.Dispose();
                            // Only the largest connected piece is kept. It is then eroded by 13.5
                            // so the inspected area stays clear of the part edge.
                            largestRegion = connectedRegions.SelectShapeStd("max_area", 70);
                            selectedRegion.Dispose();
                            selectedRegion = largestRegion.ErosionCircle(13.5);

                            // When a particle region is set, it is cut out of the inspection area,
                            // so particles are not reported again as blob defects.
                            if (ParticleRegion != null && ParticleRegion.IsInitialized())
                            {
                                differenceRegion.Dispose();
                                differenceRegion = selectedRegion.Difference(ParticleRegion);
                                selectedRegion.Dispose();
                                selectedRegion = differenceRegion;
                            }
                            imgReduce.Dispose();
                            // The reduced image limits ImageSpace.原始 checks to the mask; images
                            // taken from SpaceImgs are passed without this mask.
                            imgReduce = Imgs[i].ReduceDomain(selectedRegion);

                            //差分1
                            DefectAbsInfo absDefect = channel.AbsBlobDefect1;
                            DefectData defectData = new DefectData();

                            // Each of the three absolute checks picks its image the same way:
                            // ImageSpace.原始 uses the reduced channel image, and any other space
                            // reads SpaceImgs with a 1-based channel and the enum value minus one.
                            // For example, imgchannel 2 with a space whose value is 3 reads
                            // SpaceImgs[1][2].
                            if (absDefect.enabled)
                            {
                                if (absDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    // An imgchannel beyond SpaceImgs.Count, or a space beyond the
                                    // inner list, throws here and ends the whole pass through the
                                    // catch.
                                    findImage = SpaceImgs[absDefect.imgchannel - 1][(int)absDefect.imgSpace - 1];
                                }

                                List<HImage> spaceImages = null;

                                // The whole space list of the configured channel is also handed to
                                // the detector when that channel exists; otherwise null is passed.
                                if (SpaceImgs != null && SpaceImgs.Count >= absDefect.imgchannel)
                                {
                                    spaceImages = SpaceImgs[absDefect.imgchannel - 1];
                                }

                                bool funRes = _TDefect.FindAbsBlobDefect(absDefect, findImage, out defectData, spaceImages);

                                // Found, not the return value, decides whether results are kept.
                                // Every kept defect is tagged with the loop channel i, not with
                                // imgchannel, and appended.
                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //差分2
                            absDefect = channel.AbsBlobDefect2;
                            // findImage and defectData are reassigned before use, so nothing from
                            // the first check carries into this one.
                            if (absDefect.enabled)
                            {
                                if (absDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[absDefect.imgchannel - 1][(int)absDefect.imgSpace - 1];
                                }

                                List<HImage> spaceImages = null;

                                if (SpaceImgs != null && SpaceImgs.Count >= absDefect.imgchannel)
                                {
                                    spaceImages = SpaceImgs[absDefect.imgchannel - 1];
                                }

                                bool funRes = _TDefect.FindAbsBlobDefect(absDefect, findImage, out defectData, spaceImages);

                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //差分3
                            absDefect = channel.AbsBlobDefect3;
                            if (absDefect.enabled)
                            {
                                if (absDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[absDefect.imgchannel - 1][(int)absDefect.imgSpace - 1];
                                }

                                List<HImage> spaceImages = null;

                                if (SpaceImgs != null && SpaceImgs.Count >= absDefect.imgchannel)
                                {
                                    spaceImages = SpaceImgs[absDefect.imgchannel - 1];
                                }

                                bool funRes = _TDefect.FindAbsBlobDefect(absDefect, findImage, out defectData, spaceImages);

                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //亮缺陷1
                            DefectRelInfo relDefect = channel.RelBlobDefect1;
                            // Relative checks use the same image selection as the absolute ones
                            // but receive no space list.
                            if (relDefect.enabled)
                            {
                                if (relDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[relDefect.imgchannel - 1][(int)relDefect.imgSpace - 1];
                                }

                                bool funRes = _TDefect.FindRelBlobDefect(relDefect, findImage, out defectData);

                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //亮缺陷2
                            relDefect = channel.RelBlobDefect2;
                            if (relDefect.enabled)
                            {
                                if (relDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[relDefect.imgchannel - 1][(int)relDefect.imgSpace - 1];
                                }

                                bool funRes = _TDefect.FindRelBlobDefect(relDefect, findImage, out defectData);

                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //亮缺陷3
                            relDefect = channel.RelBlobDefect3;
                            if (relDefect.enabled)
                            {
                                if (relDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[relDefect.imgchannel - 1][(int)relDefect.imgSpace - 1];
                                }

                                bool funRes = _TDefect.FindRelBlobDefect(relDefect, findImage, out defectData);

                                if (defectData.Found)
                                {
                                    foreach (var item in defectData.defectResults)
                                    {
                                        item.ImgChannel = i;
                                    }
                                    DefectResults.AddRange(defectData.defectResults);
                                }
                            }

                            //颗粒
                            ParticleInfo particleDefect = channel.ParicleDefect;
                            // The particle search replaces ParticleResults instead of appending,
                            // and only when it reports success. With several channels enabled, the
                            // list holds the last successful channel's particles, and it keeps the
                            // previous list if every search fails.
                            if (particleDefect.enabled)
                            {
                                if (particleDefect.imgSpace == ImageSpace.原始)
                                {
                                    findImage = imgReduce;
                                }
                                else
                                {
                                    findImage = SpaceImgs[particleDefect.imgchannel - 1][(int)particleDefect.imgSpace - 1];
                                }

                                bool funRes;
                                List<ParticleResult> ParticleResultTemp;
                                funRes = _TDefect.FindParticleDefect(particleDefect, findImage, out ParticleResultTemp);

                                if (funRes)
                                {
                                    ParticleResults = ParticleResultTemp;
                                }

                            }
                        }

                    }

                    // Releases the last channel's working regions and reduced image. findImage
                    // points at imgReduce or at an image held in SpaceImgs, so it is not released
                    // separately.
                    region.Dispose();
                    segRegion.Dispose();
                    outRegion.Dispose();
                    connectedRegions.Dispose();
                    largestRegion.Dispose();
                    selectedRegion.Dispose();
                    imgReduce.Dispose();
                }

            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());

            }
        }
        /// <summary>
        /// 取大图结果
        /// </summary>
        /// <returns></returns>
        public BigResult GetBigResult()
        {
            // Packs the current AI result, defect list and particle list into a new BigResult;
            // this method makes no copies of them.
            BigResult bigResult = new BigResult();
            bigResult.AIDefectLst = airesult;
            bigResult.DefectLst = DefectResults;
            bigResult.ParticleLst = ParticleResults;
            return bigResult;
        }

        public List<AIDetectInfo> GetAIDetects()
        {
            // Each detection is deep-copied through XML serialization, so callers can change the
            // copies, including is_merge, without touching this instance. XmlSerializer carries
            // the public fields, which are all the members AIDetectInfo has.
            List<AIDetectInfo> airesults = new List<AIDetectInfo>();

            for(int i=0;i< AIDetects.Count;i++)
            {
                
                AIDetectInfo detectCopy = DeepCopyHelper.DeepCopyWithXmlSerializer<AIDetectInfo>(AIDetects[i]);
                airesults.Add(detectCopy);
            }
            return airesults;
            
        }
        /// <summary>
        /// 返回颗粒数据
        /// </summary>
        /// <returns></returns>
        public string GetParticleStr()
        {
            // Builds CSV text: a header of the names of ParticleResult's int and double
            // properties, then one line per non-null particle with the same properties in the same
            // order, each field followed by a comma.
            StringBuilder sb = new StringBuilder();

            //最后一次颗粒标题加换行
            string content = "";

            // Header and rows walk this single array, so the columns line up. A line is closed
            // only when the last property in the array is reached, so that property must be int or
            // double for any line to be emitted.
            System.Reflection.PropertyInfo[] properties = typeof(ParticleResult).GetProperties();
            System.Reflection.PropertyInfo lastproperty = properties.Last();

            foreach (System.Reflection.PropertyInfo property in properties)
            {
                if (property.PropertyType == typeof(int) || property.PropertyType == typeof(double))
                {
                    content += property.Name + ",";

                    if (property == lastproperty)
                    {
                        sb.AppendLine(content);
                        content = string.Empty;
                    }

                }
            }

            content = string.Empty;

            for (int i = 0; i < ParticleResults.Count; i++)
            {
                if (ParticleResults[i] != null)
                {

                    foreach (System.Reflection.PropertyInfo property in properties)
                    {
                        if (property.PropertyType == typeof(int) || property.PropertyType == typeof(double))
                        {

                            var propertyValue = property.GetValue(ParticleResults[i]);
                            content += (propertyValue?.ToString()) + ",";

                            if (property == lastproperty)
                            {
                                sb.AppendLine(content);
                                content = string.Empty;
                            }

                        }

                    }
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 得到大料返回字符串
        /// </summary>
        /// <param name="isLocal"></param>
        /// <returns></returns>
        public string GetSendStr(bool isLocal = false)
        {
            // Non-local output starts with the header #|5|WaferTitle|BigIndex| and ends each piece
            // record with |. Local output has no header and ends each record with a line break.
            string retHead = "#|5|" + WaferTitle + "|" + BigIndex.ToString() + "|";
            string retStr = "";
            if (!isLocal)
                retStr = retHead;
            string smallStr = "";
            int small_count = 0;
            bool is_sended = false;
            if (SmallsByRow != null && SmallsByRow.Count > 0)
            {
                // Rows are read with keys 1 to Count, so SmallsByRow must use consecutive keys
                // starting at 1. A missing key throws, and it is not caught in this method.
                for (int row = 1; row <= SmallsByRow.Count; row++)
                {
                    for (int col = 0; col < SmallsByRow[row].SmallInfos.Count; ++col)
                    {
                        // Pieces flagged IsRepeat are skipped: they produce no record and do not
                        // count toward small_count.
                        if (SmallsByRow[row].SmallInfos[col].IsRepeat)
                        {
                            continue;
                        }
                        is_sended = true;

                        string bottomStr = isLocal ? "\r\n" : "|";
                        string defect_id = SmallsByRow[row].SmallInfos[col].defectID.ToString();
                        // When AI detections exist, a rectangle WaferWidth wide and WaferHeight
                        // high (half-lengths are passed) is centred on the piece. Each unmerged
                        // detection whose class is not SingleLine is then tested against it.
                        if(AIDetects.Count>0)
                        {
                            HRegion chipRegion = new HRegion();
                            chipRegion.GenEmptyRegion();
                            chipRegion.GenRectangle2(SmallsByRow[row].SmallInfos[col].Row,
                                SmallsByRow[row].SmallInfos[col].Column, 0,
                                CurrProduct.GetPos((int)Pos).WaferWidth / 2,
                                CurrProduct.GetPos((int)Pos).WaferHeight / 2);
                            foreach (var aidetect in AIDetects.Where(o=>o.is_merge==false))
                            {
                                int objid = (int)aidetect.obj_id;
                                AIDefectClass aiClass = AppCfg.Cfg.GetAIDefect(objid);
                                if (aiClass!=null && !aiClass.SingleLine)
                                {
                                    HRegion airegion = new HRegion();
                                    airegion.GenEmptyRegion();
                                    airegion.GenRectangle1(aidetect.y, aidetect.x, 
                                        aidetect.y+aidetect.h, aidetect.x+aidetect.w);

                                    if (chipRegion.Area > 0 && airegion.Area > 0)
                                    {
                                        HRegion inter = chipRegion.Intersection(airegion);
                                        // A detection belongs to the piece when more than 30% of
                                        // its own box lies inside; a 400-pixel box with 150 pixels
                                        // inside gives 0.375 and relabels the piece. Later matches
                                        // for the same piece overwrite defect_id, so the last
                                        // match wins. is_merge keeps a merged detection from
                                        // relabelling later pieces.
                                        if ((double)inter.Area / (double)airegion.Area > 0.3)
                                        {
                                            defect_id = aiClass.DefectID.ToString();
                                            aidetect.is_merge = true;
                                        }
                                        inter.Dispose();
                                        inter = null;
                                    }
                                    airegion.Dispose();
                                    airegion = null;
                                }
                            }

                            chipRegion.Dispose();
                            chipRegion = null;
                        }

                        // Record fields are column plus RectOffCol, row plus RectOffRow, X, Y,
                        // BigIndex, a constant 1, the defect id and a constant 0. With saveReport
                        // the id comes from DLInfo.DefectID, so an AI relabel does not show there,
                        // although detections are still marked merged.
                        if (AppCfg.Cfg.saveReport)
                        {
                            // Column is truncated after the offset is added, Row before it; Column
                            // 120.7 with RectOffCol 5 gives 125.
                            smallStr = ((int)(SmallsByRow[row].SmallInfos[col].Column + CurrProduct.GetPos((int)Pos).RectOffCol)).ToString() + " " + ((int)SmallsByRow[row].SmallInfos[col].Row + CurrProduct.GetPos((int)Pos).RectOffRow).ToString()
                                + " " + SmallsByRow[row].SmallInfos[col].X.ToString() + " " + SmallsByRow[row].SmallInfos[col].Y.ToString() + " " + BigIndex.ToString() + " 1 "
                                + SmallsByRow[row].SmallInfos[col].DLInfo.DefectID.ToString() + " 0";
                        }
                        else
                        {
                            smallStr = ((int)(SmallsByRow[row].SmallInfos[col].Column + CurrProduct.GetPos((int)Pos).RectOffCol)).ToString() + " " + ((int)SmallsByRow[row].SmallInfos[col].Row + CurrProduct.GetPos((int)Pos).RectOffRow).ToString()
                                + " " + SmallsByRow[row].SmallInfos[col].X.ToString() + " " + SmallsByRow[row].SmallInfos[col].Y.ToString() + " " + BigIndex.ToString() + " 1 "
                                + defect_id + " 0";
                        }

                        string channelStr = " ";
                        // Emits one value per channel, separated by spaces. A channel without a
                        // result adds only its separator, so later fields keep their positions.
                        // With ChannelCount 3 and results 1 and 0, the text is a space, 1, a
                        // space, 0 and a space.
                        for (int i = 0; i < CurrProduct.GetPos((int)Pos).ChannelCount; ++i)
                        {
                            if (SmallsByRow[row].SmallInfos[col].ChannelResult.Count > i)
                            {
                                string space = i != CurrProduct.GetPos((int)Pos).ChannelCount - 1 ? " " : "";
                                channelStr += SmallsByRow[row].SmallInfos[col].ChannelResult[i].ToString();
                                channelStr += space;
                            }
                            else
                            {
                                string spaceEx = i != CurrProduct.GetPos((int)Pos).ChannelCount - 1 ? " " : "";
                                channelStr += spaceEx;
                            }
                        }

                        string reportStr = "";

                        //条纹图
                        if (AppCfg.Cfg.saveReport)
                        {
                            // Adds the DLInfo channel, report and flaw ids when saveReport is set.
                            reportStr = reportStr + " " + SmallsByRow[row].SmallInfos[col].DLInfo.ChannelID.ToString()
                                + " " + SmallsByRow[row].SmallInfos[col].DLInfo.ReportID + " "
                                + SmallsByRow[row].SmallInfos[col].DLInfo.FlawID.ToString();
                        }

                        //灰度值
                        string grayValue = "";
                        // The gray value is appended only when the position enables it, so the
                        // number of fields per record depends on these settings.
                        if (CurrProduct.GetPos((int)Pos).GrayEnable)
                        {
                            grayValue = " " + SmallsByRow[row].SmallInfos[col].GrayValue.ToString();
                        }


                        //all条纹图
                        string allChannelStr = "";
                        if (AppCfg.Cfg.saveAllReport)
                        {
                            // Lists every defect level as channel-report-flaw-defect in brackets
                            // inside one outer pair; two levels give [[1-4-2-5][2-3-0-3]].
                            allChannelStr = " [";
                            for (int i = 0; i < SmallsByRow[row].SmallInfos[col].AllDefectLevel.Count; i++)
                            {
                                var defectLevel = SmallsByRow[row].SmallInfos[col].AllDefectLevel[i];
                                allChannelStr += "[" + defectLevel.ChannelID.ToString() + "-" + defectLevel.ReportID + "-" + defectLevel.FlawID.ToString() + "-" + defectLevel.DefectID.ToString() + "]";
                            }
                            allChannelStr += "]";
                        }


                        //all灰度值
                        string allGrayValue = "";

                        // small_count counts emitted records for the log line below.
                        retStr += smallStr + channelStr + reportStr + grayValue + allChannelStr + allGrayValue + bottomStr;
                        small_count++;
                    }
                }
            }

            // smallStr stays empty only when no piece was emitted, either because there is no map
            // or because every piece is IsRepeat. A placeholder with -1 in the sixth field is then
            // added; for BigIndex 3 it is 0 0 0 0 3 -1 0 0; with a semicolon and no separator.
            if (smallStr.Length == 0)
            {
                smallStr = "0 0 0 0 " + BigIndex.ToString() + " -1 0 0;";
                retStr += smallStr;
                is_sended = true;
            }

            AppLog.Info("大图：" + BigIndex.ToString() + "小料个数：" + small_count.ToString());


            return retStr;
        }

        /// <summary>
        /// 释放数据
        /// </summary>
        public void Dispose()
        {
            // Releases channel, field and space images, nested segment results, the piece maps and
            // the particle region. Imgs, field_images, SegResults and SmallsByRow become null,
            // while SpaceImgs is only emptied. A failure is logged, and the steps after it are
            // skipped.
            try
            {

                if (Imgs != null && Imgs.Count > 0)
                {
                    for (int i = 0; i < Imgs.Count; i++)
                    {
                        if (Imgs[i] != null)
                        {
                            Imgs[i].Dispose();
                            Imgs[i] = null;
                        }
                    }
                    Imgs.Clear();
                    Imgs = null;
                }

                // field_images has no initializer, so it is released only when something has
                // assigned it.
                if (field_images != null && field_images.Count > 0)
                {
                    for (int i = 0; i < field_images.Count; i++)
                    {
                        if (field_images[i] != null)
                        {
                            field_images[i].Dispose();
                            field_images[i] = null;
                        }
                    }
                    field_images.Clear();
                    field_images = null;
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

                if (SegResults != null && SegResults.Count > 0)
                {
                    foreach (var item in SegResults)
                    {
                        // Each segment result is itself a ResultInfo and releases its own images
                        // the same way.
                        item?.Dispose();
                    }
                    SegResults.Clear();
                    SegResults = null;
                }

                if (SmallsByRow != null && SmallsByRow.Count > 0)
                {
                    // Keys are walked from 1 to Count, as in GetSendStr.
                    for (int i = 1; i < SmallsByRow.Count+1; i++)
                    {
                        if (SmallsByRow[i] != null)
                        {
                            SmallsByRow[i].Dispose();
                            SmallsByRow[i] = null;
                        }
                    }
                    SmallsByRow.Clear();
                    SmallsByRow = null;
                }
               
                // The particle region is disposed, but the property keeps its reference.
                ParticleRegion?.Dispose();
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 颗粒区域
        /// </summary>
        public HRegion ParticleRegion { get; set; }
    }

    /// <summary>
    /// AI检测信息
    /// </summary>
    public class AIDetectInfo
    {
        /// <summary>
        /// Box in image pixels: GetSendStr treats x and w as columns and y and h as rows. obj_id
        /// selects the AI defect class from the configuration, and is_merge is set once the box has
        /// been assigned to a piece.
        /// </summary>
        public uint x;
        public uint y;
        public uint w;
        public uint h;
        public float prob;
        public uint obj_id;
        public uint track_id;
        public uint frames_counter;
        public float x_3d;
        public float y_3d;
        public float z_3d;
        /// <summary>
        /// 是否已合并到小料
        /// </summary>
        public bool is_merge;
        public int img_channel;
        public int defectID;
        public bool singleLine;
    }
}

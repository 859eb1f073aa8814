/*
 * Runs HALCON blob, particle, scratch and dark-spot defect checks on images and reports what they
 * find as DefectData, or as a ParticleResult list for the particle check. The two blob checks
 * follow the same path. A threshold step builds a defect region, closing, opening and an optional
 * border erosion clean it, and connection splits it into blobs. Count, area/feature, area-share
 * and area-sum checks then run in that order, and the first one that sets Found stops the rest.
 * The class keeps no fields, so calls share nothing and can run in any order. Each public check
 * catches its own exceptions, logs them through AppLog and returns false; the showTest and
 * showMode config flags add extra per-blob detail.
 */
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// Holds no fields. All HALCON objects are created and disposed inside each call, so one
    /// instance can be reused for any number of checks.
    /// </summary>
    public class DefectTool
    {

        /// <summary>
        /// Nothing to set up, because every check builds its working images and regions per call.
        /// </summary>
        public DefectTool()
        {
        
        }

        /// <summary>
        /// 静态瑕疵
        /// </summary>
        public bool FindAbsBlobDefect(DefectAbsInfo defect, HImage image, out DefectData defectData, List<HImage> spaceImages=null)
        {
            // rst becomes true only after the whole pipeline, including disposal, has finished. An
            // exception leaves it false, and defectData keeps whatever had been filled in up to
            // that point.
            bool rst = false;
            // Assigned before the try so that the out parameter always holds an object, even when
            // an exception is caught below.
            defectData = new DefectData();
            // The timer is reset here, and time.GetTime() is later stored in ProcTime. The final
            // assignment at the end of the try therefore covers the whole check.
            TimeCount time = new TimeCount();
            time.Reset();
            try
            {
                // HALCON returns width first and height second. The rectangle below therefore spans
                // rows 0..height and columns 0..width.
                image.GetImageSize(out int width, out int height);
                // The full-image rectangle serves three later steps: it is the source of the
                // border contour, the base of the border erosion, and the denominator of every
                // area percentage.
                HRegion Roi = new HRegion();
                Roi.GenRectangle1(0, 0, height, width);
                // Region starts empty. If no threshold pair is enabled, or thresholdType matches
                // no case, every later step still has a valid (empty) region to work on.
                HRegion Region = new HRegion();
                Region.GenEmptyRegion();
                // Only the chosen branch builds the raw defect region. All later filtering is the
                // same for every threshold type.
                switch (defect.thresholdType)
                {
                    // Up to three gray bands are united. A band counts only when both of its
                    // bounds are non-negative, so a negative bound switches that band off. For
                    // example, bands (0,50) and (200,255) select every pixel at or below 50 and
                    // every pixel at or above 200.
                    case ThresholdType.普通:
                        if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                        {
                            // The empty starting region is released before the first band replaces
                            // it. Bands two and three are then merged into whatever the first band
                            // produced.
                            Region.Dispose();
                            Region = image.Threshold(defect.thresholddown, defect.thresholdup);
                        }
                        // When the first band is disabled, this band is united with the empty
                        // starting region, so the result is just this band.
                        if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                        {
                            HRegion r1 = image.Threshold(defect.thresholddown2, defect.thresholdup2);
                            HRegion temRegion = Region.Union2(r1);
                            Region.Dispose();
                            Region = temRegion;
                        }
                        if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                        {
                            HRegion r2 = image.Threshold(defect.thresholddown3, defect.thresholdup3);
                            HRegion temRegion = Region.Union2(r2);
                            Region.Dispose();
                            Region = temRegion;
                        }
                        break;
                    // Same three optional bands, except that a band whose lower bound is above its
                    // upper bound wraps around the gray scale. For example, down=200 and up=50
                    // selects 0..50 together with 200..255.
                    case ThresholdType.循环:
                        if (defect.thresholddown >= 0 && defect.thresholdup >= 0)
                        {
                            Region.Dispose();
                            // Wrapped band: the dark part up to thresholdup and the bright part
                            // from thresholddown are thresholded separately and then merged.
                            if (defect.thresholddown > defect.thresholdup)
                            {
                                HRegion r1 = image.Threshold(0, defect.thresholdup);
                                HRegion r2 = image.Threshold(defect.thresholddown, 255);
                                Region.Dispose();
                                Region = r1.Union2(r2);
                                r1.Dispose();
                                r2.Dispose();
                            }
                            else
                            {

                                // Plain band, used when thresholddown is not above thresholdup.
                                Region = image.Threshold(defect.thresholddown, defect.thresholdup);
                            }

                        }
                        if (defect.thresholddown2 >= 0 && defect.thresholdup2 >= 0)
                        {
                            // Same wrap-around rule for the second band. Both parts are merged
                            // into the running Region, so earlier bands are kept.
                            if (defect.thresholddown2 > defect.thresholdup2)
                            {
                                HRegion r1 = image.Threshold(0, defect.thresholdup2);
                                HRegion r2 = image.Threshold(defect.thresholddown2, 255);
                                // Merging happens in two steps: the running region with the dark
                                // part first, then that result with the bright part.
                                HRegion r3=Region.Union2(r1);
                                Region.Dispose();
                                Region = r3.Union2(r2);

                                r1.Dispose();
                                r2.Dispose();
                                r3.Dispose();
                            }
                            else
                            {
                                HRegion r1 = image.Threshold(defect.thresholddown2, defect.thresholdup2);
                                HRegion temRegion = Region.Union2(r1);
                                Region.Dispose();
                                Region = temRegion;
                                r1.Dispose();
                            }

                        }
                        if (defect.thresholddown3 >= 0 && defect.thresholdup3 >= 0)
                        {
                            // Third band, with the same wrap rule and the same merge into the
                            // running region as the second band.
                            if (defect.thresholddown3 > defect.thresholdup3)
                            {
                                HRegion r1 = image.Threshold(0, defect.thresholdup3);
                                HRegion r2 = image.Threshold(defect.thresholddown3, 255);
                                HRegion r3=Region.Union2(r1);
                                Region.Dispose();
                                Region = r3.Union2(r2);
                                r1.Dispose();
                                r2.Dispose();
                                r3.Dispose();
                            }
                            else
                            {
                                HRegion r1 = image.Threshold(defect.thresholddown3, defect.thresholdup3);
                                HRegion temRegion = Region.Union2(r1);
                                Region.Dispose();
                                Region = temRegion;
                            }

                        }
                        break;
                    // Colour check over spaceImages entries 1, 2 and 3. Each channel is
                    // thresholded only inside the pixels that passed the previous one, so the
                    // result is the set of pixels inside all three bands. spaceImages must be
                    // non-null with at least four entries; otherwise the exception is caught and
                    // the method returns false.
                    case ThresholdType.颜色RGB:
                        // Only the first entry of colorPlus is used for the bands.
                        var threrangP = defect.colorPlus[0];

                        var r = spaceImages[1];
                        var imageR = new HRegion();
                        // A lower bound above the upper bound wraps around, as in the gray case.
                        // For example, threDownR=240 and threUpR=20 selects 0..20 and 240..255.
                        if (threrangP.threDownR > threrangP.threUpR)
                        {
                            var regionR1 = r.Threshold(threrangP.threDownR, 255);
                            var regionR2 = r.Threshold(0, threrangP.threUpR);
                            imageR = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageR = r.Threshold(threrangP.threDownR, threrangP.threUpR);
                        }
                        // ReduceDomain limits the second channel to the pixels accepted on the
                        // first channel, which makes the stages an AND rather than a union.
                        var g = spaceImages[2].ReduceDomain(imageR);
                        var imageG = new HRegion();
                        if (threrangP.threDownG > threrangP.threUpG)
                        {
                            var regionR1 = g.Threshold(threrangP.threDownG, 255);
                            var regionR2 = g.Threshold(0, threrangP.threUpG);
                            imageG = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageG = g.Threshold(threrangP.threDownG, threrangP.threUpG);
                        }
                        // The third channel is limited in the same way to the pixels that passed
                        // the first two stages.
                        var b = spaceImages[3].ReduceDomain(imageG);
                        var imageB = new HRegion();
                        if (threrangP.threDownB > threrangP.threUpB)
                        {
                            var regionR1 = b.Threshold(threrangP.threDownB, 255);
                            var regionR2 = b.Threshold(0, threrangP.threUpB);
                            imageB = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageB = b.Threshold(threrangP.threDownB, threrangP.threUpB);
                        }

                        // The region from the last stage already holds only pixels that passed
                        // every channel, so it replaces Region directly.
                        Region.Dispose();
                        Region = imageB;

                        imageR.Dispose();
                        g.Dispose();
                        imageG.Dispose();
                        b.Dispose();
                      
                        break;
                    // Same chained AND as the RGB case, but over spaceImages entries 4, 5 and 6,
                    // with the H, S and V bounds of colorPlus[0].
                    case ThresholdType.颜色HSV:
                        threrangP = defect.colorPlus[0];

                        var H = spaceImages[4];
                        var imageH = new HRegion();
                        if (threrangP.threDownH > threrangP.threUpH)
                        {
                            var regionR1 = H.Threshold(threrangP.threDownH, 255);
                            var regionR2 = H.Threshold(0, threrangP.threUpH);
                            imageH = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageH = H.Threshold(threrangP.threDownH, threrangP.threUpH);
                        }
                        // Saturation is tested only where the hue band already matched.
                        var S = spaceImages[5].ReduceDomain(imageH);
                        var imageS = new HRegion();
                        if (threrangP.threDownS > threrangP.threUpS)
                        {
                            var regionR1 = S.Threshold(threrangP.threDownS, 255);
                            var regionR2 = S.Threshold(0, threrangP.threUpS);
                            imageS = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageS = S.Threshold(threrangP.threDownS, threrangP.threUpS);
                        }
                        // Value is tested only where both hue and saturation matched.
                        var V = spaceImages[6].ReduceDomain(imageS);
                        var imageV = new HRegion();
                        if (threrangP.threDownV > threrangP.threUpV)
                        {
                            var regionR1 = V.Threshold(threrangP.threDownV, 255);
                            var regionR2 = V.Threshold(0, threrangP.threUpV);
                            imageV = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageV = V.Threshold(threrangP.threDownV, threrangP.threUpV);
                        }

                        Region.Dispose();
                        Region = imageV;
                        imageH.Dispose();
                        S.Dispose();
                        imageS.Dispose();
                        V.Dispose();
                        break;
                    // Chains all six stages, entries 1 to 6 of spaceImages in R, G, B, H, S, V
                    // order. A pixel survives only if it lies inside every band, so each added
                    // stage can only shrink the region.
                    case ThresholdType.颜色Plus:

                        threrangP = defect.colorPlus[0];

                        var r_plus = spaceImages[1];
                        var imageR_Plus = new HRegion();
                        if (threrangP.threDownR > threrangP.threUpR)
                        {
                            var regionR1 = r_plus.Threshold(threrangP.threDownR, 255);
                            var regionR2 = r_plus.Threshold(0, threrangP.threUpR);
                            imageR_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageR_Plus = r_plus.Threshold(threrangP.threDownR, threrangP.threUpR);
                        }
                        var g_plus = spaceImages[2].ReduceDomain(imageR_Plus);
                        var imageG_Plus = new HRegion();
                        if (threrangP.threDownG > threrangP.threUpG)
                        {
                            var regionR1 = g_plus.Threshold(threrangP.threDownG, 255);
                            var regionR2 = g_plus.Threshold(0, threrangP.threUpG);
                            imageG_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageG_Plus = g_plus.Threshold(threrangP.threDownG, threrangP.threUpG);
                        }
                        var b_plus = spaceImages[3].ReduceDomain(imageG_Plus);
                        var imageB_Plus = new HRegion();
                        if (threrangP.threDownB > threrangP.threUpB)
                        {
                            var regionR1 = b_plus.Threshold(threrangP.threDownB, 255);
                            var regionR2 = b_plus.Threshold(0, threrangP.threUpB);
                            imageB_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageB_Plus = b_plus.Threshold(threrangP.threDownB, threrangP.threUpB);
                        }

                        // The HSV stages continue from the pixels that passed the three RGB bands,
                        // not from the full image.
                        var H_plus = spaceImages[4].ReduceDomain(imageB_Plus);
                        var imageH_Plus = new HRegion();
                        if (threrangP.threDownH > threrangP.threUpH)
                        {
                            var regionR1 = H_plus.Threshold(threrangP.threDownH, 255);
                            var regionR2 = H_plus.Threshold(0, threrangP.threUpH);
                            imageH_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageH_Plus = H_plus.Threshold(threrangP.threDownH, threrangP.threUpH);
                        }
                        var S_plus = spaceImages[5].ReduceDomain(imageH_Plus);
                        var imageS_Plus = new HRegion();
                        if (threrangP.threDownS > threrangP.threUpS)
                        {
                            var regionR1 = S_plus.Threshold(threrangP.threDownS, 255);
                            var regionR2 = S_plus.Threshold(0, threrangP.threUpS);
                            imageS_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageS_Plus = S_plus.Threshold(threrangP.threDownS, threrangP.threUpS);
                        }
                        var V_plus = spaceImages[6].ReduceDomain(imageS_Plus);
                        var imageV_Plus = new HRegion();
                        if (threrangP.threDownV > threrangP.threUpV)
                        {
                            var regionR1 = V_plus.Threshold(threrangP.threDownV, 255);
                            var regionR2 = V_plus.Threshold(0, threrangP.threUpV);
                            imageV_Plus = regionR1.Union2(regionR2);
                            regionR1.Dispose();
                            regionR2.Dispose();
                        }
                        else
                        {
                            imageV_Plus = V_plus.Threshold(threrangP.threDownV, threrangP.threUpV);
                        }

                        Region.Dispose();
                        Region = imageV_Plus;

                        imageR_Plus.Dispose();
                        g_plus.Dispose();
                        imageG_Plus.Dispose();
                        b_plus.Dispose();
                        H_plus.Dispose();
                        imageH_Plus.Dispose();
                        S_plus.Dispose();
                        imageS_Plus.Dispose();
                        V_plus.Dispose();
                       
                        break;
                }
                // Runs only when there is something to test. The image frame is turned into a
                // one-pixel margin region, and each blob whose minimum distance to that margin is
                // zero, which means it touches the image edge, is kept. Every other blob is
                // dropped.
                if (defect.filterBorder && Region.Area > 0)
                {
                    // The contour of the full-image rectangle traces the image frame. Filling it
                    // with "margin" gives a region made only of the frame line.
                    HXLDCont borderXld = Roi.GenContourRegionXld("border");
                    HRegion borderRegion = borderXld.GenRegionContourXld("margin");
                    HRegion borderUnion = borderRegion.Union1();
                    HRegion connectRegion = Region.Connection();
                    // HALCON object indices are 1-based, so the loop below runs from 1 to
                    // componentCount.
                    int componentCount = connectRegion.CountObj();
                    HRegion resRegion = new HRegion();
                    resRegion.GenEmptyRegion();
                    HRegion singleRegion = new HRegion();
                    HTuple R1 = new HTuple();
                    HTuple C1 = new HTuple();
                    HTuple R2 = new HTuple();
                    HTuple C2 = new HTuple();
                    HRegion tempRegion = new HRegion();
                    if (componentCount > 0)
                    {
                        for (int i = 1; i <= componentCount; i++)
                        {
                            singleRegion.Dispose();
                            singleRegion = connectRegion.SelectObj(i);
                            R1.Dispose();
                            C1.Dispose();
                            R2.Dispose();
                            C2.Dispose();
                            // A distance of zero means the blob reaches the frame line, and only
                            // such blobs are appended to resRegion.
                            if (singleRegion.DistanceRrMin(borderUnion, out R1, out C1, out R2, out C2) == 0)
                            {
                                tempRegion.Dispose();
                                // ConcatObj appends the blob as a separate object. The clone keeps
                                // resRegion independent of tempRegion, which is disposed on the
                                // next pass.
                                tempRegion = resRegion.ConcatObj(singleRegion);
                                resRegion.Dispose();
                                resRegion = tempRegion.Clone();
                            }
                            singleRegion.Dispose();
                        }
                    }
                    // The kept blobs are merged into one region. If none touched the frame, Region
                    // ends up empty and every later check sees no blobs.
                    Region.Dispose();
                    Region = resRegion.Union1();
                    borderXld.Dispose();
                    borderRegion.Dispose();
                    borderUnion.Dispose();
                    connectRegion.Dispose();
                    resRegion.Dispose();
                    singleRegion.Dispose();
                    tempRegion.Dispose();
                    R1.Dispose();
                    C1.Dispose();
                    R2.Dispose();
                    C2.Dispose();
                }
                // Closing runs before opening. Closing first bridges small gaps between nearby
                // pixels, and opening then removes specks narrower than its circle. Swapping the
                // two steps changes which fragments survive.
                if (defect.closevalue > 0)
                {
                    var temRegion = Region.ClosingCircle(defect.closevalue);
                    Region.Dispose();
                    Region = temRegion;
                }
                if (defect.openvalue > 0)
                {
                    var temRegion = Region.OpeningCircle(defect.openvalue);
                    Region.Dispose();
                    Region = temRegion;
                }
                // From here on Region holds one object per connected blob, which the counting and
                // per-blob feature checks rely on.
                var reg1 = Region.Connection();
                Region.Dispose();
                Region = reg1;
                // Clips the blobs to the image eroded by a circle of erovalue+0.5, which drops a
                // band about erovalue pixels wide along the image edge. For example, erovalue=10
                // gives radius 10.5. Connection runs again because clipping can split a blob in
                // two.
                if (defect.erovalue > 0)
                {
                    var reg = Roi.ErosionCircle(defect.erovalue + 0.5);
                    var reg2 = Region.Intersection(reg);
                    Region.Dispose();
                    Region = reg2.Connection();
                    reg2.Dispose();
                }
                // Debug path: every blob that reaches this point is recorded, before any check, as
                // a PreFlawInfo marked "静态".
                if (AppCfg.Cfg.showTest)
                {
                    var  showReg = new HRegion();
                    for (int i = 1; i <= Region.CountObj(); i++)
                    {
                        var flawInfo = new PreFlawInfo();
                        flawInfo.desc = "静态";
                        showReg.Dispose();
                        showReg = Region.SelectObj(i);
                        flawInfo.CalFeatures(showReg.Clone());
                        flawInfo.imgChannel = defect.imgchannel;
                        // Blob area as an integer percentage of the image. For example, a
                        // 5000-pixel blob in a 1000×1000 image gives 0.5, which truncates to 0.
                        flawInfo.area_rate = (int)(showReg.Area / (double)Roi.Area * 100);
                        defectData.preFlawInfos.Add(flawInfo);
                    }
                    showReg.Dispose();
                }

                
                // blobCount and connectionRegion are shared by all four checks. Whichever check
                // assigns them last decides which blobs the result loop reports.
                int blobCount = 0;
                HRegion connectionRegion = new HRegion();
                // The order of these feature names fixes the index of each value in the arrays
                // read below (0 area … 13 rect2_phi). Reordering or inserting a name shifts every
                // index used in both feature loops.
                HTuple features = new HTuple();
                features.Dispose();
                features[0] = "area";
                features[1] = "circularity";
                features[2] = "width";
                features[3] = "height";
                features[4] = "roundness";
                features[5] = "compactness";
                features[6] = "convexity";
                features[7] = "rectangularity";
                features[8] = "rect2_len1";
                features[9] = "rect2_len2";
                features[10] = "holes_num";
                features[11] = "area_holes";
                features[12] = "dist_deviation";
                features[13] = "rect2_phi";
                HTuple valueTuple = new HTuple();
                valueTuple.Dispose();
                HRegion singleReg = new HRegion();
                // Count check. It counts the blobs with area at least num1area. In normal mode it
                // fires when the count exceeds num1; with num1Reverse it fires when the count is
                // at most num1. For example, with num1=3, four blobs fire normal mode, while zero
                // to three blobs fire reversed mode.
                if (!defectData.Found)
                {
                    if (defect.num1 > 0)
                    {
                        connectionRegion.Dispose();
                        connectionRegion = Region.SelectShape("area", "and", defect.num1area, double.MaxValue);
                        blobCount = connectionRegion.CountObj();
                        if (blobCount > defect.num1 && defect.num1Reverse == false)
                        {
                            defectData.Found = true;
                            defectData.funtype = "静态个数";
                        }
                        else if (blobCount <= defect.num1 && defect.num1Reverse == true)
                        {
                            defectData.Found = true;
                            defectData.funtype = "静态个数";
                        }

                    }

                }
                // Collects the 1-based indices of the blobs that pass the feature filter.
                // SelectObj then picks exactly those blobs.
                HTuple selectReg = new HTuple();
                // In reversed mode the area check also runs with area=0; in normal mode it needs
                // area>0. It is skipped once an earlier check has fired, and when it runs it
                // replaces the blob set of the count check.
                if (((defect.area >= 0 && defect.areaReverse == true) || (defect.area > 0 && defect.areaReverse == false)) && (!defectData.Found))
                {
                    connectionRegion.Dispose();
                    // Keeps the blobs whose area lies between area and areaUp inclusive. The
                    // feature filter below then works only on these blobs.
                    connectionRegion = Region.SelectShape("area", "and", defect.area, defect.areaUp);
                    blobCount = connectionRegion.CountObj();
                    if (blobCount > 0)
                    {
                        // "Any" mode: a blob is kept when at least one enabled feature lies inside
                        // its bounds. If no feature is enabled, no blob is kept. If Condition
                        // matches neither mode, no feature filter runs and every blob in the area
                        // range counts.
                        if (defect.Features.Condition == ConditionType.满足任意一个)
                        {
                            for (int i = 1; i <= blobCount; i++)
                            {
                                singleReg.Dispose();
                                singleReg = connectionRegion.SelectObj(i);
                                valueTuple.Dispose();
                                valueTuple = singleReg.RegionFeatures(features);
                                // values follows the order of the features tuple, so values[1] is
                                // circularity, values[8] is rect2_len1, and so on.
                                double[] values = (double[])valueTuple.DArr.Clone();
                                double area = singleReg.Area.TupleMax();
                                double ccycircularity = values[1];
                                double ccywidth = values[2];
                                double ccyheight = values[3];
                                double ccyroundness = values[4];
                                double ccycompactness = values[5];
                                double ccyconvexity = values[6];
                                double ccyrectangularity = values[7];
                                double ccyrect2len1 = values[8];
                                double ccyrect2len2 = values[9];
                                // Elongation of the smallest rotated rectangle. For example,
                                // len1=20 and len2=4 give 5. Under C# double division, len2=0
                                // gives infinity, or NaN when len1 is also 0, and such a value
                                // fails any finite upper bound.
                                double ccyRect2rate = ccyrect2len1 / ccyrect2len2;
                                double ccyholes_num = values[10];
                                double ccyarea_holes = values[11];
                                double ccydist_dev = values[12];
                                double ccyskeleton;
                                double ccyrect2phi = values[13];
                                // The skeleton feature is the pixel count of the blob's skeleton,
                                // which grows with the length of thin or branched shapes.
                                var skeleton = singleReg.Skeleton();
                                ccyskeleton = skeleton.Area[0].D;
                                skeleton.Dispose();
                                // rect2_phi arrives in radians and is converted to degrees, so
                                // Rect2_angleDown and Rect2_angleUp are given in degrees. For
                                // example, 0.785 rad becomes about 45.
                                ccyrect2phi = ((new HTuple(ccyrect2phi)).TupleDeg())[0].D;
                                bool temp = false;
                                // temp stops testing after the first match, so each blob index is
                                // appended at most once however many features match.
                                if (!temp && ccycircularity >= defect.Features.CircularityDown && ccycircularity <= defect.Features.CircularityUp && defect.Features.CircularityEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyroundness >= defect.Features.RoundnessDown && ccyroundness <= defect.Features.RoundnessUp && defect.Features.RoundnessEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccycompactness >= defect.Features.CompactnessDown && ccycompactness <= defect.Features.CompactnessUp && defect.Features.CompactnessEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyconvexity >= defect.Features.ConvextyDown && ccyconvexity <= defect.Features.ConvextyUp && defect.Features.ConvextyEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrectangularity >= defect.Features.RectangularityDown && ccyrectangularity <= defect.Features.RectangularityUp && defect.Features.RectangularityEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrect2len1 >= defect.Features.Rect2_len1Down && ccyrect2len1 <= defect.Features.Rect2_len1Up && defect.Features.Rect2_len1Enable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrect2len2 >= defect.Features.Rect2_len2Down && ccyrect2len2 <= defect.Features.Rect2_len2Up && defect.Features.Rect2_len2Enable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyRect2rate >= defect.Features.Rect2_rateDown && ccyRect2rate <= defect.Features.Rect2_rateUp && defect.Features.Rect2_rateEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyholes_num >= defect.Features.HolenumDown && ccyholes_num <= defect.Features.HolenumUp && defect.Features.HolenumEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyarea_holes >= defect.Features.HoleAreaDown && ccyarea_holes <= defect.Features.HoleAreaUp && defect.Features.HoleAreaEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccydist_dev >= defect.Features.Dis_devDown && ccydist_dev <= defect.Features.Dis_devUp && defect.Features.Dis_devEnabled == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyskeleton >= defect.Features.SkeletonDown && ccyskeleton <= defect.Features.SkeletonUp && defect.Features.SkeletonEnabled == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrect2phi >= defect.Features.Rect2_angleDown && ccyrect2phi <= defect.Features.Rect2_angleUp && defect.Features.Rect2_angleEnable == true)
                                {
                                    selectReg = selectReg.TupleConcat(i);
                                    temp = true;
                                }
                            }
                            // Keeps only the selected blobs, then splits them again so that
                            // connectionRegion holds one object per blob for the count and the
                            // result boxes.
                            var selRegion = connectionRegion.SelectObj(selectReg);
                            connectionRegion.Dispose();
                            connectionRegion = selRegion.Connection();
                            selRegion.Dispose();

                        }
                        else if (defect.Features.Condition == ConditionType.满足所有)
                        {
                            // "All" mode: a blob is kept only when every enabled feature lies
                            // inside its bounds. A disabled feature always passes. Because &&
                            // binds tighter than ||, each test reads (in range and enabled) or
                            // disabled.
                            for (int i = 1; i <= blobCount; i++)
                            {
                                singleReg.Dispose();
                                singleReg = connectionRegion.SelectObj(i);
                                valueTuple.Dispose();
                                valueTuple = singleReg.RegionFeatures(features);
                                double[] values = (double[])valueTuple.DArr.Clone();
                                double area = singleReg.Area.TupleMax();
                                double ccycircularity = values[1];
                                double ccywidth = values[2];
                                double ccyheight = values[3];
                                double ccyroundness = values[4];
                                double ccycompactness = values[5];
                                double ccyconvexity = values[6];
                                double ccyrectangularity = values[7];
                                double ccyrect2len1 = values[8];
                                double ccyrect2len2 = values[9];
                                double ccyRect2rate;
                                double ccyholes_num = values[10];
                                double ccyarea_holes = values[11];
                                double ccydist_dev = values[12];
                                double ccyskeleton;
                                double ccyrect2phi = values[13];
                                var skeleton = singleReg.Skeleton();
                                ccyskeleton = skeleton.Area[0].D;
                                skeleton.Dispose();
                                ccyrect2phi = ((new HTuple(ccyrect2phi)).TupleDeg())[0].D;
                                ccyRect2rate = ccyrect2len1 / ccyrect2len2;
                                if (ccycircularity >= defect.Features.CircularityDown && ccycircularity <= defect.Features.CircularityUp && defect.Features.CircularityEnable == true || defect.Features.CircularityEnable == false)
                                {
                                    if (ccyroundness >= defect.Features.RoundnessDown && ccyroundness <= defect.Features.RoundnessUp && defect.Features.RoundnessEnable == true || defect.Features.RoundnessEnable == false)
                                    {
                                        if (ccycompactness >= defect.Features.CompactnessDown && ccycompactness <= defect.Features.CompactnessUp && defect.Features.CompactnessEnable == true || defect.Features.CompactnessEnable == false)
                                        {
                                            if (ccyconvexity >= defect.Features.ConvextyDown && ccyconvexity <= defect.Features.ConvextyUp && defect.Features.ConvextyEnable == true || defect.Features.ConvextyEnable == false)
                                            {
                                                if (ccyrectangularity >= defect.Features.RectangularityDown && ccyrectangularity <= defect.Features.RectangularityUp && defect.Features.RectangularityEnable == true || defect.Features.RectangularityEnable == false)
                                                {
                                                    if (ccyrect2len1 >= defect.Features.Rect2_len1Down && ccyrect2len1 <= defect.Features.Rect2_len1Up && defect.Features.Rect2_len1Enable == true || defect.Features.Rect2_len1Enable == false)
                                                    {
                                                        if (ccyrect2len2 >= defect.Features.Rect2_len2Down && ccyrect2len2 <= defect.Features.Rect2_len2Up && defect.Features.Rect2_len2Enable == true || defect.Features.Rect2_len2Enable == false)
                                                        {
                                                            if (ccyRect2rate >= defect.Features.Rect2_rateDown && ccyRect2rate <= defect.Features.Rect2_rateUp && defect.Features.Rect2_rateEnable == true || defect.Features.Rect2_rateEnable == false)
                                                            {
                                                                // From here on the tests leave out "Enable == true".
                                                                // The effect is the same, because "in range or
                                                                // disabled" accepts exactly the blobs that "(in
                                                                // range and enabled) or disabled" accepts.
                                                                if (ccyholes_num >= defect.Features.HolenumDown && ccyholes_num <= defect.Features.HolenumUp || defect.Features.HolenumEnable == false)
                                                                {
                                                                    if (ccyarea_holes >= defect.Features.HoleAreaDown && ccyarea_holes <= defect.Features.HoleAreaUp || defect.Features.HoleAreaEnable == false)
                                                                    {
                                                                        if (ccydist_dev >= defect.Features.Dis_devDown && ccydist_dev <= defect.Features.Dis_devUp || defect.Features.Dis_devEnabled == false)
                                                                        {
                                                                            if (ccyskeleton >= defect.Features.SkeletonDown && ccyskeleton <= defect.Features.SkeletonUp || defect.Features.SkeletonEnabled == false)
                                                                            {
                                                                                if (ccyrect2phi >= defect.Features.Rect2_angleDown && ccyrect2phi <= defect.Features.Rect2_angleUp || defect.Features.Rect2_angleEnable == false)
                                                                                {
                                                                                    selectReg = selectReg.TupleConcat(i);
                                                                                }
                                                                            }

                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            var selRegion = connectionRegion.SelectObj(selectReg);
                            connectionRegion.Dispose();
                            connectionRegion = selRegion.Connection();
                            selRegion.Dispose();

                        }
                    }
                    // The count after feature filtering decides the result. Normal mode fires on
                    // one or more survivors; reversed mode fires only when none survive, and then
                    // the result loop adds no boxes.
                    blobCount = connectionRegion.CountObj();
                    if (blobCount > 0 && defect.areaReverse == false)
                    {
                        defectData.Found = true;
                        defectData.funtype = "静态面积";
                    }
                    else if (blobCount == 0 && defect.areaReverse == true)
                    {
                        defectData.Found = true;
                        defectData.funtype = "静态面积取反";
                    }
                }

                // Share check. Blobs of at least areaScalearea are merged into one region, which
                // fires when its total area reaches areaScale percent of the image. For example,
                // in a 1000×1000 image areaScale=2 sets the limit at 20000 pixels, and three
                // 8000-pixel blobs (24000) fire it.
                if (defect.areaScale > 0 && (!defectData.Found))
                {
                    // The product is converted to double, giving the pixel area the merged region
                    // must reach.
                    double realValue = ((new HTuple((defect.areaScale / 100.0))) * Roi.Area);
                    var temRegion = Region.SelectShape("area", "and", defect.areaScalearea, double.MaxValue);
                    var res = temRegion.Union1();
                    connectionRegion.Dispose();
                    // Union1 returns a single region, so blobCount here is 0 or 1 and at most one
                    // box is reported.
                    connectionRegion = res.SelectShape("area", "and", realValue, double.MaxValue);
                    blobCount = connectionRegion.CountObj();
                    if (blobCount > 0 && defect.areaScaleReverse == false)
                    {
                        defectData.DefectCount = blobCount;
                        defectData.ProcTime = time.GetTime();
                        defectData.Found = true;
                        defectData.funtype = "静态面积比例";
                    }
                    else if (blobCount == 0 && defect.areaScaleReverse == true)
                    {
                        defectData.ProcTime = time.GetTime();
                        defectData.Found = true;
                        defectData.funtype = "静态面积比例取反";
                    }
                    temRegion.Dispose();
                    temRegion = null;
                    res.Dispose();
                }
                // Sum check. The blobs with area at least areaAddarea are merged, and the check
                // fires when the total lies between areaAdd and areaAddMax. For example, with
                // areaAdd=500 and areaAddMax=5000, blobs of 300 and 400 pixels give 700 and fire
                // it.
                if (defect.areaAdd > 0 && (!defectData.Found))
                {
                    HRegion temRegion = Region.SelectShape("area", "and", defect.areaAddarea, 9999999);
                    HRegion res = temRegion.Union1();
                    connectionRegion.Dispose();
                    connectionRegion = res.SelectShape("area", "and", defect.areaAdd, defect.areaAddMax);
                    blobCount = connectionRegion.CountObj();
                    if (blobCount > 0 && defect.areaAddReverse == false)
                    {
                        defectData.DefectCount = blobCount;
                        defectData.ProcTime = time.GetTime();
                        defectData.Found = true;
                        defectData.funtype = "静态面积累加";
                    }
                    else if (blobCount == 0 && defect.areaAddReverse == true)
                    {
                        defectData.ProcTime = time.GetTime();
                        defectData.Found = true;
                        defectData.funtype = "静态面积累加取反";
                    }
                    temRegion.Dispose();
                    temRegion = null;
                    res.Dispose();
                }
                var singlereg = new HRegion();
                // blobCount and connectionRegion come from whichever check ran last. A reported box
                // therefore belongs to that check's regions, and for the merged-area checks that
                // is a single box around all contributing blobs.
                if (defectData.Found)
                {
                    // In the reversed modes blobCount is 0, so Found can be true while
                    // defectResults stays empty. With num1Reverse, the blobs that were counted are
                    // still boxed.
                    for (int i = 1; i <= blobCount; i++)
                    {
                        var result = new DefectResult();
                        singlereg.Dispose();
                        singlereg = connectionRegion.SelectObj(i);
                        HTuple rect1, rect2, rect3, rect4;
                        // The axis-parallel bounding box of the blob, stored as top-left and
                        // bottom-right row and column.
                        singlereg.SmallestRectangle1(out rect1, out rect2, out rect3, out rect4);
                        result.Row1 = rect1;
                        result.Column1 = rect2;
                        result.Row2 = rect3;
                        result.Column2 = rect4;
                        result.Desc = defectData.funtype;
                        result.DefectId = defect.defectID;
                        result.Area = (int)singlereg.Area;
                        if (AppCfg.Cfg.showTest)
                        {
                            // Debug path: the blob region is cloned so the result keeps its own
                            // copy after singlereg is disposed.
                            result.Region = singlereg.Clone();
                            var flawInfo = new FlawInfo();
                            flawInfo.desc = defectData.funtype;
                            flawInfo.CalFeatures(singlereg);
                            flawInfo.num = blobCount;
                            // Same truncated integer percentage as the pre-check records. For
                            // example, 30000 pixels out of 1000000 gives 3.
                            flawInfo.area_rate = (int)(singlereg.Area / (double)Roi.Area * 100);
                            flawInfo.imgChannel = defect.imgchannel;
                            result.FlawInfo = flawInfo;
                        }
                        defectData.defectResults.Add(result);
                    }
                    singlereg.Dispose();
                }
                features.Dispose();
                features = null;
                valueTuple.Dispose();
                valueTuple = null;
                singleReg.Dispose();
                singleReg = null;
                Region.Dispose();
                Region = null;
                connectionRegion.Dispose();
                connectionRegion = null;
                // Set only after every temporary has been disposed. An error in any step, disposal
                // included, leaves the method returning false.
                rst = true;
                // Overwrites the earlier ProcTime values, so the stored time covers the whole
                // check and not only the check that fired.
                defectData.ProcTime = time.GetTime();
            }
            catch (Exception ex)
            {
                // The error is only logged. The caller has to use the return value to tell a
                // failed run from a run that found nothing.
                AppLog.Error("FindAbsBlobDefect Error:" + ex.ToString());
            }
            return rst;
        }
        /// <summary>
        /// Dynamic check: local-contrast (VarThreshold) or mean-offset thresholding, followed by
        /// the same count, area/feature, share and sum checks as the static path, but with no
        /// reversed variants. Returns true when the check ran without an error.
        /// </summary>
        public bool FindRelBlobDefect(DefectRelInfo defect, HImage image, out DefectData defectData)
        {
            // Returns true only when every step below ran. An exception leaves it false and
            // defectData partly filled.
            bool rst = false;
            defectData = new DefectData();
            try
            {
                image.GetImageSize(out int width, out int height);
                // The full-image rectangle is used for the average intensity, the border erosion
                // and the area percentages.
                HRegion roi = new HRegion();
                roi.GenRectangle1(0, 0, height, width);
                HImage temImage = new HImage();
                
                HImage meanImage=new HImage();
                HImage diffImage = new HImage();
                HRegion defectRegion = new HRegion();
                // Maps the contrast setting to a VarThreshold polarity. "not_equal" picks pixels
                // that differ from the local mean in either direction; if contrast matches no
                // case, "dark" stays.
                string polarity = "dark";
                switch (defect.contrast)
                {
                    case DefectContrast.暗瑕疵:
                        polarity = "dark";
                        break;
                    case DefectContrast.亮瑕疵:
                        polarity = "light";
                        break;
                    case DefectContrast.所有瑕疵:
                        polarity = "not_equal";
                        break;
                }
                switch (defect.funtype)
                {
                    case FunType.Standard:
                    default:
                        // Local-contrast threshold over a matrixwidth×matrixheight window with
                        // deviation factor 0.8 and absolute threshold threfun. A pixel is selected
                        // when it differs from its local mean in the chosen direction by at least
                        // the larger of 0.8×local deviation and threfun.
                        defectRegion = image.VarThreshold(defect.matrixwidth, defect.matrixheight, 0.8, defect.threfun, polarity);
                        break;
                    // Global threshold set relative to the mean gray of the whole image. 暗瑕疵
                    // selects 0 up to mean−threfun; every other contrast, 所有瑕疵 included, selects
                    // mean+threfun up to 255.
                    case FunType.Average:
                        double ave, deviation;
                        ave = roi.Intensity(image, out deviation);
                        double thre_down = 0;
                        double thre_up = 255;
                        if (defect.contrast == DefectContrast.暗瑕疵)
                        {
                            thre_down = 0;
                            // For example, mean 120 and threfun 30 give 0..90. If mean−threfun
                            // would be 0 or less, the upper bound is forced to 1, so only gray 0
                            // and 1 are selected.
                            thre_up = ave - defect.threfun;
                            if (thre_up <= 0) thre_up = 1;
                        }
                        else
                        {
                            thre_up = 255;
                            // For example, mean 120 and threfun 30 give 150..255. The lower bound
                            // is capped at 255, so only full-white pixels remain in that case.
                            thre_down = ave + defect.threfun;
                            if (thre_down >= 255) thre_down = 255;
                        }
                        defectRegion = image.Threshold(thre_down, thre_up);
                        break;
                }
                // Same closing-then-opening order as the static check: small gaps are bridged
                // first, then thin specks are removed.
                if (defect.closevalue > 0)
                {
                    var temRegion = defectRegion.ClosingCircle(defect.closevalue);
                    defectRegion.Dispose();
                    defectRegion = temRegion;
                }
                if (defect.openvalue > 0)
                {
                    var temRegion = defectRegion.OpeningCircle(defect.openvalue);
                    defectRegion.Dispose();
                    defectRegion = temRegion;
                }
                // From here on the region holds one object per blob, which the counting and
                // feature steps need.
                var reg1 = defectRegion.Connection();
                defectRegion.Dispose();
                defectRegion = reg1;
                // Drops blob pixels within about erovalue pixels of the image edge. Connection
                // runs again because clipping can split blobs.
                if (defect.erovalue > 0)
                {
                    var reg = roi.ErosionCircle(defect.erovalue + 0.5);
                    var reg2 = defectRegion.Intersection(reg);
                    defectRegion.Dispose();
                    defectRegion = reg2.Connection();
                    reg2.Dispose();
                }
                // Debug path: every blob is recorded before any check, marked "动态", with its area
                // as a truncated image percentage.
                if (AppCfg.Cfg.showTest)
                {
                    for (int i = 1; i <= defectRegion.CountObj(); i++)
                    {
                        var flawInfo = new PreFlawInfo();
                        flawInfo.desc = "动态";
                        HRegion singleReg = defectRegion.SelectObj(i);
                        flawInfo.CalFeatures(singleReg);
                        flawInfo.imgChannel = defect.imgchannel;
                        flawInfo.area_rate = (int)(singleReg.Area / (double)roi.Area * 100);
                        defectData.preFlawInfos.Add(flawInfo);
                        singleReg.Dispose();
                    }
                }
                int defectNum = 0;
                // Count check. It counts blobs with area at least num2area and fires when the
                // count exceeds num2. Those blobs are then what the result loop reports.
                if (defect.num2 > 0)
                {
                    var temRegion = defectRegion.SelectShape("area", "and", defect.num2area, 9999999);
                    defectNum = temRegion.CountObj();
                    // For example, with num2=2 a third blob of at least num2area pixels fires the
                    // check.
                    if (defectNum > defect.num2)
                    {
                        defectData.Found = true;
                        defectData.funtype = "动态个数";
                    }
                    temRegion.Dispose();
                    temRegion = null;
                }

                // When the count check fired, connectRegion is rebuilt with the same area filter
                // so the result loop has those blobs. Otherwise it starts empty and is replaced by
                // whichever later check runs.
                var connectRegion = defectData.Found ? defectRegion.SelectShape("area", "and", defect.num2area, 9999999) : new HRegion();
                var  selectedIndices = new HTuple();
                // Area check: only a lower bound, areafun, and no reversed mode. It then applies
                // the same feature filter as the static path, but without the skeleton and angle
                // features.
                if (defect.areafun > 0 && (!defectData.Found))
                {
                    connectRegion = defectRegion.SelectShape("area", "and", defect.areafun, 9999999);
                    defectNum = connectRegion.CountObj();
                    if (defectNum > 0)
                    {
                        // "Any" mode: a blob passes when at least one enabled feature is within
                        // bounds. If no feature is enabled, nothing passes.
                        if (defect.Features.Condition == ConditionType.满足任意一个)
                        {
                            for (int i = 1; i <= defectNum; i++)
                            {
                                HRegion singleReg = connectRegion.SelectObj(i);
                                // The list has thirteen names. Their order sets the index of each
                                // value in valueTuple, and unlike the static check it has no
                                // rect2_phi entry.
                                HTuple features = new HTuple();
                                features.Dispose();
                                features[0] = "area";
                                features[1] = "circularity";
                                features[2] = "width";
                                features[3] = "height";
                                features[4] = "roundness";
                                features[5] = "compactness";
                                features[6] = "convexity";
                                features[7] = "rectangularity";
                                features[8] = "rect2_len1";
                                features[9] = "rect2_len2";
                                features[10] = "holes_num";
                                features[11] = "area_holes";
                                features[12] = "dist_deviation";
                                var valueTuple = singleReg.RegionFeatures(features);

                                double area = singleReg.Area.TupleMax();
                                // Each element of the result tuple is cast to double by its
                                // position in the feature list.
                                double ccycircularity = (double)valueTuple[1];
                                double ccywidth = (double)valueTuple[2];
                                double ccyheight = (double)valueTuple[3];
                                double ccyroundness = (double)valueTuple[4];
                                double ccycompactness = (double)valueTuple[5];
                                double ccyconvexity = (double)valueTuple[6];
                                double ccyrectangularity = (double)valueTuple[7];
                                double ccyrect2len1 = (double)valueTuple[8];
                                double ccyrect2len2 = (double)valueTuple[9];
                                // Elongation ratio. For example, len1=20 and len2=4 give 5; len2=0
                                // gives infinity or NaN, which fails any finite upper bound.
                                double ccyRect2rate = ccyrect2len1 / ccyrect2len2;
                                double ccyholes_num = (double)valueTuple[10];
                                double ccyarea_holes = (double)valueTuple[11];
                                double ccydist_dev = (double)valueTuple[12];
                                // temp makes the first matching feature decide, so a blob index is
                                // appended only once.
                                bool temp = false;
                                if (!temp && ccycircularity >= defect.Features.CircularityDown && ccycircularity <= defect.Features.CircularityUp && defect.Features.CircularityEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;

                                }
                                if (!temp && ccyroundness >= defect.Features.RoundnessDown && ccyroundness <= defect.Features.RoundnessUp && defect.Features.RoundnessEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccycompactness >= defect.Features.CompactnessDown && ccycompactness <= defect.Features.CompactnessUp && defect.Features.CompactnessEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyconvexity >= defect.Features.ConvextyDown && ccyconvexity <= defect.Features.ConvextyUp && defect.Features.ConvextyEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrectangularity >= defect.Features.RectangularityDown && ccyrectangularity <= defect.Features.RectangularityUp && defect.Features.RectangularityEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrect2len1 >= defect.Features.Rect2_len1Down && ccyrect2len1 <= defect.Features.Rect2_len1Up && defect.Features.Rect2_len1Enable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyrect2len2 >= defect.Features.Rect2_len2Down && ccyrect2len2 <= defect.Features.Rect2_len2Up && defect.Features.Rect2_len2Enable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyRect2rate >= defect.Features.Rect2_rateDown && ccyRect2rate <= defect.Features.Rect2_rateUp && defect.Features.Rect2_rateEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyholes_num >= defect.Features.HolenumDown && ccyholes_num <= defect.Features.HolenumUp && defect.Features.HolenumEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccyarea_holes >= defect.Features.HoleAreaDown && ccyarea_holes <= defect.Features.HoleAreaUp && defect.Features.HoleAreaEnable == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                if (!temp && ccydist_dev >= defect.Features.Dis_devDown && ccydist_dev <= defect.Features.Dis_devUp && defect.Features.Dis_devEnabled == true)
                                {
                                    selectedIndices = selectedIndices.TupleConcat(i);
                                    temp = true;
                                }
                                singleReg.Dispose();
                            }
                            // Only the selected blobs are kept, and they are split again so that
                            // each blob is counted and boxed separately.
                            var anyRegion = connectRegion.SelectObj(selectedIndices);
                            connectRegion.Dispose();
                            connectRegion = anyRegion.Connection();
                            anyRegion.Dispose();
                        }
                        else if (defect.Features.Condition == ConditionType.满足所有)
                        {
                            // "All" mode: a blob passes only when every enabled feature is within
                            // bounds, and disabled features always pass.
                            for (int i = 1; i <= defectNum; i++)
                            {
                                var singleReg = connectRegion.SelectObj(i);

                                HTuple features = new HTuple();
                                features.Dispose();
                                features[0] = "area";
                                features[1] = "circularity";
                                features[2] = "width";
                                features[3] = "height";
                                features[4] = "roundness";
                                features[5] = "compactness";
                                features[6] = "convexity";
                                features[7] = "rectangularity";
                                features[8] = "rect2_len1";
                                features[9] = "rect2_len2";
                                features[10] = "holes_num";
                                features[11] = "area_holes";
                                features[12] = "dist_deviation";
                                var valueTuple = singleReg.RegionFeatures(features);

                                double area = singleReg.Area.TupleMax();
                                double ccycircularity = (double)valueTuple[1];
                                double ccywidth = (double)valueTuple[2];
                                double ccyheight = (double)valueTuple[3];

                                double ccyroundness = (double)valueTuple[4];
                                double ccycompactness = (double)valueTuple[5];
                                double ccyconvexity = (double)valueTuple[6];
                                double ccyrectangularity = (double)valueTuple[7];
                                double ccyrect2len1 = (double)valueTuple[8];
                                double ccyrect2len2 = (double)valueTuple[9];
                                double ccyRect2rate;
                                ccyRect2rate = ccyrect2len1 / ccyrect2len2;
                                double ccyholes_num = (double)valueTuple[10];
                                double ccyarea_holes = (double)valueTuple[11];
                                double ccydist_dev = (double)valueTuple[12];
                                if (ccycircularity >= defect.Features.CircularityDown && ccycircularity <= defect.Features.CircularityUp && defect.Features.CircularityEnable == true || defect.Features.CircularityEnable == false)
                                {
                                    if (ccyroundness >= defect.Features.RoundnessDown && ccyroundness <= defect.Features.RoundnessUp && defect.Features.RoundnessEnable == true || defect.Features.RoundnessEnable == false)
                                    {
                                        if (ccycompactness >= defect.Features.CompactnessDown && ccycompactness <= defect.Features.CompactnessUp && defect.Features.CompactnessEnable == true || defect.Features.CompactnessEnable == false)
                                        {
                                            if (ccyconvexity >= defect.Features.ConvextyDown && ccyconvexity <= defect.Features.ConvextyUp && defect.Features.ConvextyEnable == true || defect.Features.ConvextyEnable == false)
                                            {
                                                if (ccyrectangularity >= defect.Features.RectangularityDown && ccyrectangularity <= defect.Features.RectangularityUp && defect.Features.RectangularityEnable == true || defect.Features.RectangularityEnable == false)
                                                {
                                                    if (ccyrect2len1 >= defect.Features.Rect2_len1Down && ccyrect2len1 <= defect.Features.Rect2_len1Up && defect.Features.Rect2_len1Enable == true || defect.Features.Rect2_len1Enable == false)
                                                    {
                                                        if (ccyrect2len2 >= defect.Features.Rect2_len2Down && ccyrect2len2 <= defect.Features.Rect2_len2Up && defect.Features.Rect2_len2Enable == true || defect.Features.Rect2_len2Enable == false)
                                                        {
                                                            if (ccyRect2rate >= defect.Features.Rect2_rateDown && ccyRect2rate <= defect.Features.Rect2_rateUp && defect.Features.Rect2_rateEnable == true || defect.Features.Rect2_rateEnable == false)
                                                            {
                                                                // These tests leave out "Enable == true", which is
                                                                // equivalent: "in range or disabled" accepts the
                                                                // same blobs.
                                                                if (ccyholes_num >= defect.Features.HolenumDown && ccyholes_num <= defect.Features.HolenumUp || defect.Features.HolenumEnable == false)
                                                                {
                                                                    if (ccyarea_holes >= defect.Features.HoleAreaDown && ccyarea_holes <= defect.Features.HoleAreaUp || defect.Features.HoleAreaEnable == false)
                                                                    {
                                                                        if (ccydist_dev >= defect.Features.Dis_devDown && ccydist_dev <= defect.Features.Dis_devUp || defect.Features.Dis_devEnabled == false)
                                                                        {
                                                                            selectedIndices = selectedIndices.TupleConcat(i);

                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                            }
                            var selRegion = connectRegion.SelectObj(selectedIndices);
                            connectRegion.Dispose();
                            connectRegion = selRegion.Connection();
                            selRegion.Dispose();
                        }
                        // The check fires on any surviving blob, and DefectCount records how many
                        // blobs survived.
                        defectNum = connectRegion.CountObj();
                        if (defectNum > 0)
                        {
                            defectData.DefectCount = defectNum;
                            defectData.Found = true;
                            defectData.funtype = "动态面积";
                        }
                    }
                }
                // Share check as in the static path: blobs of at least areafunScalearea are merged
                // and fire the check when they cover areafunScale percent of the image. For
                // example, 5 percent of a 2000×1000 image is 100000 pixels.
                if (defect.areafunScale > 0 && (!defectData.Found))
                {
                    double realValue = ((new HTuple((defect.areafunScale / 100.0))) * roi.Area);
                    var temRegion = defectRegion.SelectShape("area", "and", defect.areafunScalearea, double.MaxValue);
                    var res = temRegion.Union1();
                    connectRegion.Dispose();
                    // The merged result is a single region, so defectNum is 0 or 1 and at most one
                    // box is reported.
                    connectRegion = res.SelectShape("area", "and", realValue, double.MaxValue);
                    res.Dispose();
                    defectNum = connectRegion.CountObj();
                    if (defectNum > 0)
                    {
                        defectData.DefectCount = defectNum;
                        defectData.Found = true;
                        defectData.funtype = "动态面积比例";
                    }
                }
                // Sum check: blobs of at least areafunAddarea are merged, and the check fires when
                // the total is at least areafunAdd. There is no upper bound here, unlike the
                // static check.
                if (defect.areafunAdd > 0 && (!defectData.Found))
                {
                    HRegion temRegion = defectRegion.SelectShape("area", "and", defect.areafunAddarea, double.MaxValue);
                    var res = temRegion.Union1();
                    temRegion.Dispose();
                    connectRegion.Dispose();
                    connectRegion = res.SelectShape("area", "and", defect.areafunAdd, double.MaxValue);
                    res.Dispose();
                    defectNum = connectRegion.CountObj();
                    if (defectNum > 0)
                    {
                        defectData.DefectCount = defectNum;
                        defectData.Found = true;
                        defectData.funtype = "动态面积累加";
                    }
                }
                var singleRegion = new HRegion();
                if (defectData.Found)
                {
                    // defectNum and connectRegion come from the last check that ran. When only the
                    // count check fired, both are the blobs of at least num2area.
                    for (int i = 1; i <= defectNum; i++)
                    {
                        var result = new DefectResult();
                        singleRegion.Dispose();
                        singleRegion = connectRegion.SelectObj(i);
                        HTuple rect1, rect2, rect3, rect4;
                        // Bounding box of each reported blob, as its top-left and bottom-right
                        // corners in image coordinates.
                        singleRegion.SmallestRectangle1(out rect1, out rect2, out rect3, out rect4);
                        result.Row1 = rect1;
                        result.Column1 = rect2;
                        result.Row2 = rect3;
                        result.Column2 = rect4;
                        result.Desc = defectData.funtype;
                        result.DefectId = defect.defectID;
                        result.Area = (int)singleRegion.Area;
                        if (AppCfg.Cfg.showTest)
                        {
                            result.Region = singleRegion.Clone();
                            var flawInfo = new FlawInfo();
                            flawInfo.desc = defectData.funtype;
                            flawInfo.CalFeatures(singleRegion);
                            flawInfo.num = defectNum;
                            // Truncated integer percentage of the image area. For example, 12000
                            // pixels in a 1000×1000 image gives 1.
                            flawInfo.area_rate = (int)(singleRegion.Area / (double)roi.Area * 100);
                            flawInfo.imgChannel = defect.imgchannel;
                            result.FlawInfo = flawInfo;
                        }
                        defectData.defectResults.Add(result);
                    }
                    singleRegion.Dispose();
                }
                temImage.Dispose();
                temImage = null;
                
                meanImage.Dispose();
                meanImage = null;
                diffImage.Dispose();
                diffImage = null;
                defectRegion.Dispose();
                defectRegion = null;
                connectRegion.Dispose();
                connectRegion = null;
                // Reached only after all disposals. An exception anywhere before it returns false.
                rst = true;
            }
            catch (Exception ex)
            {

                AppLog.Error("FindRelBlobDefect Error:" + ex.ToString());
            }

            return rst;
        }

        /// <summary>
        /// 灰尘瑕疵
        /// </summary>
        public bool FindParticleDefect(ParticleInfo defect, HImage image, out List<ParticleResult> particleResults)
        {
            // rst turns true only after all temporaries are disposed. A caught exception leaves it
            // false.
            bool rst = false;
            // Built before the try and handed out in the finally block, so the caller always gets
            // a list. After an error it holds the particles added so far.
            List<ParticleResult> particles = new List<ParticleResult>();
            try
            {
                // An empty placeholder, replaced by the smoothed image when meanValue is positive.
                // It is disposed at the end in either case.
                HImage meanImg = new HImage();
                HRegion region;
                // "not_equal" is the default, so any logicType not listed below picks pixels that
                // differ from the local mean in either direction.
                string polarity = "not_equal";
                switch (defect.logicType)
                {
                    case LogicType.暗:
                        polarity = "dark";
                        break;
                    case LogicType.亮:
                        polarity = "light";
                        break;
                    case LogicType.不相等:
                        polarity = "not_equal";
                        break;
                }
                // With meanValue above zero the image is first smoothed by a square mean filter of
                // that size, and the contrast threshold runs on the smoothed image.
                if (defect.meanValue > 0)
                {
                    meanImg.Dispose();
                    meanImg = image.MeanImage(defect.meanValue, defect.meanValue);
                    // The first threshold uses absThresholdDown. When absThresoldUp is positive, a
                    // second, stronger threshold is subtracted, which keeps only moderate-contrast
                    // pixels. For example, with a small deviation term, down=10 and up=40 keep a
                    // pixel 25 gray below its local mean and drop one 50 below.
                    region = meanImg.VarThreshold(defect.matrixWidth, defect.matrixHeight, defect.stdScale, defect.absThresholdDown, polarity);
                    if (defect.absThresoldUp > 0)
                    {
                        var tmpRegion = meanImg.VarThreshold(defect.matrixWidth, defect.matrixHeight, defect.stdScale, defect.absThresoldUp, polarity);
                        var res = region.Difference(tmpRegion);
                        region.Dispose();
                        region = res;
                        tmpRegion.Dispose();
                    }
                }
                else
                {
                    // Same two-threshold band as above, applied to the unsmoothed image.
                    region = image.VarThreshold(defect.matrixWidth, defect.matrixHeight, defect.stdScale, defect.absThresholdDown, polarity);
                    if (defect.absThresoldUp > 0)
                    {
                        var tmpRegion = image.VarThreshold(defect.matrixWidth, defect.matrixHeight, defect.stdScale, defect.absThresoldUp, polarity);
                        var res = region.Difference(tmpRegion);
                        region.Dispose();
                        region = res;
                        tmpRegion.Dispose();
                    }
                }
                // The region is split into components, and components with no area are dropped.
                var reg2 = region.Connection();
                var reg = reg2.SelectShape("area", "and", 1, double.MaxValue);
                // Closing merges nearby specks into one particle. The components are united first
                // so the closing can bridge gaps between them, and then split again.
                if (defect.closeValue > 0)
                {
                    var tmpReg = reg.Union1();
                    var opening = tmpReg.ClosingCircle(defect.closeValue);
                    reg2.Dispose();
                    reg = opening.Connection();
                    tmpReg.Dispose();
                    opening.Dispose();
                }
                else
                {
                    reg2.Dispose();
                }

                // Particles are kept when their area lies between minArea and maxArea inclusive.
                HRegion roiSelect = reg.SelectShape("area", "and", defect.minArea, defect.maxArea);
                int count = roiSelect.CountObj();
                
                if (count > 0)
                {
                    HTuple min;
                    HTuple max;
                    HTuple range;
                    // Gray min, max and range come from the smoothed image when smoothing is on.
                    // The mean gray and the gray sum below always come from the original image, so
                    // minRange is compared against smoothed values.
                    if (defect.meanValue > 0)
                    {
                        roiSelect.MinMaxGray(meanImg, 0, out min, out max, out range);
                    }
                    else
                    {
                        roiSelect.MinMaxGray(image, 0, out min, out max, out range);
                    }
                    // AreaCenter supplies the areas. row and col are then overwritten by
                    // SmallestCircle, so X and Y are the centre of the smallest enclosing circle,
                    // not the centroid.
                    var area = roiSelect.AreaCenter(out HTuple row, out HTuple col);
                    roiSelect.SmallestCircle(out row, out col, out HTuple r);
                    var grayVal = roiSelect.Intensity(image, out HTuple stdval);
                    double[] MinDouble = new double[count];
                    double[] MaxDouble = new double[count];
                    double[] RangeDouble = new double[count];
                    long[] AreaLong = new long[count];
                    double[] RowDouble = new double[count];
                    double[] ColumnDouble = new double[count];
                    double[] RadiusDouble = new double[count];
                    double[] MeanDouble = new double[count];
                    // All arrays are aligned by particle index, because every HALCON call above
                    // returns one value per object of roiSelect in the same order.
                    MinDouble = (double[])min.DArr.Clone();
                    MaxDouble = (double[])max.DArr.Clone();
                    RangeDouble = (double[])range.DArr.Clone();
                    AreaLong = (long[])area.LArr.Clone();
                    RowDouble = (double[])row.DArr.Clone();
                    ColumnDouble = (double[])col.DArr.Clone();
                    RadiusDouble = (double[])r.DArr.Clone();
                    MeanDouble = (double[])grayVal.DArr.Clone();
                    // Each particle is measured on its own worker. Iterations only read the shared
                    // arrays, so the lock around the list is the only synchronisation, and the
                    // list order need not follow particle order.
                    Parallel.For(0, RangeDouble.Length, i =>
                        {
                            // Particles whose gray range is below minRange are skipped and produce
                            // no result.
                            if (RangeDouble[i] >= defect.minRange)
                            {
                                var tempRegion = new HRegion();
                                // HALCON object indices start at 1, while the arrays start at 0.
                                tempRegion = roiSelect.SelectObj(i + 1);
                                var tmpR = new HTuple();
                                var tmpC = new HTuple();
                                var tmpgray = new HTuple();
                                tempRegion.GetRegionPoints(out tmpR, out tmpC);
                                // Original gray values at every pixel of the particle, summed into
                                // GrayAddUp.
                                tmpgray = image.GetGrayval(tmpR, tmpC);
                                HTuple Width = tempRegion.RegionFeatures("width");
                                HTuple Height = tempRegion.RegionFeatures("height");
                                var pr = new ParticleResult();
                                pr.X = (int)ColumnDouble[i];
                                pr.Y = (int)RowDouble[i];
                                pr.Area = (int)AreaLong[i];
                                pr.Width = (int)Width.D;
                                pr.Height = (int)Height.D;
                                // Diameter is twice the smallest enclosing circle radius, rounded
                                // to two decimals. For example, radius 3.456 gives 6.91.
                                pr.Diameter = Math.Round(RadiusDouble[i] * 2, 2);
                                pr.GrayAddUp = (int)tmpgray.TupleSum().D;
                                pr.GrayMax = (int)MaxDouble[i];
                                pr.GrayMin = (int)MinDouble[i];
                                pr.GrayRange = (int)RangeDouble[i];
                                pr.MeanGray = (int)MeanDouble[i];
                                // For example, MeanGray 100 and Area 25 give sqrt(4·100·25) = 100.
                                // The product is formed in int before the square root is taken.
                                pr.GrayEnergy = (int)Math.Sqrt(4 * (pr.MeanGray) * (pr.Area));
                                if (AppCfg.Cfg.showTest)
                                    pr.HRegion = tempRegion.Clone();
                                lock (particles)
                                {
                                    particles.Add(pr);
                                }
                                tempRegion.Dispose();
                                tmpR.Dispose();
                                tmpC.Dispose();
                                tmpgray.Dispose();
                            }

                        });
                }
                meanImg.Dispose();
                region.Dispose();
                reg.Dispose();
                roiSelect.Dispose();
                rst = true;
            }
            catch (Exception ex)
            {

                AppLog.Error(ex.ToString());
            }
            finally
            {
                // Runs on success and on error, so the out parameter is always set.
                particleResults = particles;
            }
            return rst;
        }
        /// <summary>
        /// 互惠瑕疵
        /// </summary>
        private bool IsSpaceDefect(HRegion roi, HRegion roiTrans, SpaceLogic spaceLogic, HImage imgSpace)
        {
            // Starts as true and is cleared only when a rule rejects the pair. An unmatched
            // logicType, or an exception, therefore reports a defect.
            bool rst = true;
            try
            {
                double roiMean, roiDeviation;
                // Compares the mean gray of the two regions measured on the same image, imgSpace.
                roiMean = roi.Intensity(imgSpace, out roiDeviation);
                double transMean, transDeviation;
                transMean = roiTrans.Intensity(imgSpace, out transDeviation);
                switch (spaceLogic.logicType)
                {
                    case LogicType.暗:
                        // Dark rule: a defect only when the region is at least logicvalue darker
                        // than roiTrans. For example, transMean 120 and logicvalue 10: roiMean 105
                        // stays true, and 115 turns false.
                        if (roiMean > transMean - spaceLogic.logicvalue)
                        {
                            rst = false;
                        }
                        break;
                    case LogicType.亮:
                        // Bright rule: a defect only when roiMean reaches at least
                        // transMean+logicvalue. For example, 120+10 needs 130 or more.
                        if (roiMean < transMean + spaceLogic.logicvalue) rst = false;
                        break;
                    case LogicType.相等:
                        // 相等 rule: a defect only when roiMean lies within ±logicvalue of
                        // transMean. For example, with 120 and 10, any mean from 110 to 130 stays
                        // true.
                        if (roiMean < transMean - spaceLogic.logicvalue || roiMean > transMean + spaceLogic.logicvalue) rst = false;
                        break;
                }
               

            }
            catch (Exception ex)
            {

                AppLog.Error(ex.ToString());
            }
            return rst;
        }
        /// <summary>
        /// Scratch check using Steger line detection on imgReduce. defectData.DefectCount is the
        /// number of lines kept. Returns true when the check ran without an error, and does nothing
        /// when defect.enabled is false.
        /// </summary>
        public bool FindScratchesDefect(ScratchesInfo defect, HRegion regionTrans, HImage imgReduce, out DefectData defectData)
        {
            // Returns true when the check finished, including the disabled case. An exception
            // leaves it false.
            bool rst = false;
            defectData = new DefectData();
            TimeCount time = new TimeCount();
            time.Reset();
            try
            {
                // In showMode the caller's regionTrans is cloned so the result keeps its own copy.
                if (AppCfg.Cfg.showMode)
                    defectData.TransRegion = regionTrans.Clone();
                // Only 暗瑕疵 searches for dark lines; every other contrast setting searches for
                // light ones.
                string darkStr = defect.contrast == DefectContrast.暗瑕疵 ? "dark" : "light";
                // When the check is disabled, only ProcTime is filled in, and Found keeps the
                // value DefectData was constructed with.
                if (defect.enabled)
                {
                    // Lines are then searched on the gradient magnitude, scaled to the full gray
                    // range, instead of the raw gray values. The caller's imgReduce object is
                    // disposed here, so the caller must not use it after a call with useDerivate
                    // set.
                    if (defect.useDerivate)
                    {
                        var tmpImg = imgReduce.DerivateGauss(defect.derSigma, "gradient");
                        imgReduce.Dispose();
                        imgReduce = tmpImg.ScaleImageMax();
                        tmpImg.Dispose();
                    }
                    // Steger line detection with smoothing sigma smoothvalue and hysteresis
                    // thresholds low and high, for bar-shaped lines of the chosen polarity.
                    var cc = imgReduce.LinesGauss(defect.smoothvalue, defect.low, defect.high,
                        darkStr, "true", "bar-shaped", "true");
                    // Joins contour pieces that lie along a common line into longer contours and
                    // keeps their attributes, so one broken scratch counts once.
                    var Collinear = cc.UnionCollinearContoursXld(10, 5, 2, 0.1, "attr_keep");
                    int scratchCount = 0;
                    var reg = new HRegion();
                    reg.GenEmptyRegion();
                    // selectType picks one of two paths. false works on filled regions with length
                    // and aspect filters; true keeps contours by their own length.
                    if (defect.selectType == false)
                    {
                        reg.Dispose();
                        // Each contour becomes one filled region, so scratchCount starts as the
                        // number of merged contours.
                        reg = Collinear.GenRegionContourXld("filled");
                        scratchCount = reg.CountObj();
                        // Keeps only the scratch parts inside regionTrans eroded by erovalue+0.5.
                        // Parts split by the clip become separate scratches, and empty ones are
                        // dropped.
                        if (defect.erovalue > 0 && scratchCount > 0)
                        {
                            var ero = regionTrans.ErosionCircle(defect.erovalue + 0.5);
                            var insideRegion = reg.Intersection(ero);
                            var insideParts = insideRegion.Connection();
                            var nonEmptyParts = insideParts.SelectShape("area", "and", 1, double.MaxValue);
                            reg.Dispose();
                            reg = nonEmptyParts;
                            scratchCount = reg.CountObj();
                            ero.Dispose();
                            insideRegion.Dispose();
                            insideParts.Dispose();

                        }
                        // rect2_len1 is half the length of the smallest rotated rectangle, so
                        // minlength and maxlength here are half-lengths. For example, a 100-pixel
                        // scratch has rect2_len1 of about 50.
                        if (defect.minlength > 0 && scratchCount > 0)
                        {
                            var res = reg.SelectShape("rect2_len1", "and", defect.minlength, defect.maxlength);
                            reg.Dispose();
                            reg = res;
                            scratchCount = reg.CountObj();
                        }
                        var keptIndices = new HTuple();
                        // Keeps long, thin regions: those whose len1/len2 exceeds whRatio, plus
                        // any with len2 equal to 0. For example, len1=30 and len2=3 give 10, which
                        // passes whRatio=5.
                        if (defect.whRatio > 0 && scratchCount > 0)
                        {
                            HRegion singleReg = new HRegion();
                            for (int i = 1; i <= scratchCount; i++)
                            {
                                singleReg.Dispose();
                                singleReg = reg.SelectObj(i);
                                double row1, col1, len1, len2, phi;
                                // The out parameters arrive in the order row, column, angle,
                                // half-length, half-width.
                                singleReg.SmallestRectangle2(out row1, out col1, out phi, out len1, out len2);
                                if (len2 == 0)
                                {
                                    keptIndices = keptIndices.TupleConcat(i);
                                    continue;
                                }
                                double wh = len1 / len2;
                                if (defect.whRatio < wh && len2 > 0 && len1 > 0)
                                {
                                    keptIndices = keptIndices.TupleConcat(i);
                                    continue;
                                }
                            }
                            singleReg.Dispose();
                            singleReg = null;
                            // Only the kept regions remain. They are split again so that
                            // scratchCount matches the number of separate regions.
                            var selectRes = reg.SelectObj(keptIndices);
                            reg.Dispose();
                            reg = selectRes.Connection();
                            scratchCount = reg.CountObj();
                            selectRes.Dispose();

                        }
                        keptIndices.Dispose();
                        keptIndices = null;
                    }
                    else
                    {
                        // Here minlength is compared with the full contour length, not a
                        // half-length as on the region path. For example, minlength=50 keeps a
                        // 60-pixel contour.
                        var longContours = Collinear.SelectContoursXld("contour_length", defect.minlength, double.MaxValue, -0.5, 0.5);
                        scratchCount = longContours.CountObj();
                        if (scratchCount > 0)
                        {
                            HTuple region_row = new HTuple();
                            HTuple region_col = new HTuple();
                            region_row.Dispose();
                            region_col.Dispose();
                            for (int j = 1; j <= scratchCount; j++)
                            {
                                HTuple row = new HTuple();
                                HTuple col = new HTuple();
                                var contour = longContours.SelectObj(j);
                                contour.GetContourXld(out row, out col);
                                HTuple temrow = region_row.TupleConcat(row);
                                HTuple temcol = region_col.TupleConcat(col);
                                region_row.Dispose();
                                region_col.Dispose();
                                region_row = temrow;
                                region_col = temcol;
                                var singleReg = new HRegion();
                                // The region is built from the contour's own points, so it is a
                                // thin line of pixels rather than a filled shape.
                                singleReg.GenRegionPoints(row, col);
                               
                                var tempRegion = reg.ConcatObj(singleReg);
                                reg.Dispose();
                                // Filtering on area at least 1 also removes the empty object that
                                // reg started with, so only real scratch regions stay in reg.
                                reg = tempRegion.SelectShape("area", "and", 1, double.MaxValue);
                                tempRegion.Dispose();
                                singleReg.Dispose();
                                singleReg = null;
                            }
                        }
                    }
                    // DefectCount is the number of scratches kept on the chosen path.
                    if (scratchCount > 0)
                    {
                        defectData.DefectCount = scratchCount;
                        defectData.Found = true;
                        defectData.funtype = "划伤";
                    }
                    if (AppCfg.Cfg.showMode)
                    {
                        // In showMode one FlawInfo is added per scratch. It uses indices
                        // 1..scratchCount of reg, so reg must hold at least that many objects.
                        for (int i = 1; i <= scratchCount; i++)
                        {
                            var flawInfo = new FlawInfo();
                            flawInfo.desc = "划伤";
                            var singleRegion = reg.SelectObj(i);
                            flawInfo.CalFeatures(singleRegion);
                            flawInfo.imgChannel = defect.imgchannel;
                            defectData.flawInfos.Add(flawInfo);
                        }
                    }
                    cc.Dispose();
                    cc = null;
                    Collinear.Dispose();
                    Collinear = null;
                    reg.Dispose();
                    reg = null;
                }
                // Set on every successful run, including when the check is disabled.
                defectData.ProcTime = time.GetTime();
                rst = true;
            }
            catch (Exception ex)
            {
                AppLog.Error("FindScratchesDefect Error:" + ex.ToString());
            }
            return rst;
        }




        /// <summary>
        /// 麻点瑕疵
        /// </summary>
        public bool FindFFTDefect(FFTDetectInfo defect, HRegion regionTrans, HImage image, HHomMat2D transData, out DefectData defectData)
        {
            // rst becomes true only after every part of regionTrans has been processed and its
            // temporaries disposed.
            bool rst = false;
            TimeCount time = new TimeCount();
            time.Reset();
            defectData = new DefectData();
            try
            {
                // The inspection region is moved into image coordinates by transData before it is
                // split into separate parts.
                HRegion reg1 = regionTrans.AffineTransRegion(transData, "nearest_neighbor");
                HRegion reg2 = reg1.Connection();
                int count = reg2.CountObj();
                // Each connected part is inspected in its own crop, so thresholds adapt to the
                // local brightness of each part.
                for (int i = 1; i <= count; i++)
                {
                    var reg3 = reg2.SelectObj(i);
                    int row1, col1, row2, col2;
                    reg3.SmallestRectangle1(out row1, out col1, out row2, out col2);
                    // Coordinates inside the crop are relative to (row1,col1). Blobs are shifted
                    // by that offset before they are reported in image coordinates.
                    HImage crop = image.CropRectangle1(row1, col1, row2, col2);
                    int w1, h1;
                    crop.GetImageSize(out w1, out h1);
                    HImage smoothCrop = crop.MeanImage(2, 2);
                    HRegion regionDom = smoothCrop.GetDomain();
                    double mean, deviation;
                    // Mean and deviation are taken over the whole smoothed crop and used to find
                    // unusually bright pixels.
                    mean = smoothCrop.Intensity(regionDom, out deviation);
                    HRegion brightRegion = smoothCrop.Threshold(mean + deviation, 255);
                    // Pixels brighter than mean+deviation are painted with the mean, so bright
                    // spots do not raise the local statistics used to find dark spots. For
                    // example, mean 100 and deviation 15 set every pixel of 115 or more to 100.
                    HImage equHis = smoothCrop.PaintRegion(brightRegion, mean, "fill");
                    HImage equHis2 = equHis.MeanImage(3, 3);
                    // The window is half the crop size, using integer division; for example, a
                    // 201×100 crop gives 100×50. Dark pixels are selected when they fall below the
                    // local mean by at least defect.threshold, or by 0.1 times the local deviation
                    // if that is larger.
                    HRegion region = equHis2.VarThreshold(w1 / 2, h1 / 2, 0.1, defect.threshold, "dark");
                    // erovalue here sets the radius of an opening (erovalue+0.5), which removes
                    // dark parts thinner than that circle.
                    if (defect.erovalue > 0)
                    {
                        var opening = region.OpeningCircle(defect.erovalue + 0.5);
                        region.Dispose();
                        region = opening;
                    }
                    HRegion connectRegion = region.Connection();
                    // Only dark blobs of at least defect.area pixels count.
                    HRegion selecttion = connectRegion.SelectShape("area", "and", defect.area, double.MaxValue);
                    if (selecttion.CountObj() > 0)
                    {

                        if (AppCfg.Cfg.showMode)
                        {
                            for (int j = 1; j <= selecttion.CountObj(); j++)
                            {
                                var flawInfo = new FlawInfo();
                                flawInfo.desc = "色差缺陷";
                                HRegion singleReg = selecttion.SelectObj(j);
                                HHomMat2D trans = new HHomMat2D();
                                // A pure shift by (row1,col1) with no rotation, which maps crop
                                // coordinates back to image coordinates.
                                trans.VectorAngleToRigid(0, 0, 0, row1, col1, 0);
                                HRegion singleReg2 = singleReg.AffineTransRegion(trans, "nearest_neighbor");
                                flawInfo.CalFeatures(singleReg2);
                                flawInfo.imgChannel = defect.imgchannel;
                                defectData.flawInfos.Add(flawInfo);
                                singleReg2.Dispose();
                            }
                        }
                        // Found becomes true once any part has a qualifying blob and stays true
                        // while the remaining parts are checked. DefectCount is not set by this
                        // check.
                        defectData.Found = true;
                    }
                    crop.Dispose();
                    crop = null;
                    smoothCrop.Dispose();
                    smoothCrop = null;
                    regionDom.Dispose();
                    regionDom = null;
                    brightRegion.Dispose();
                    brightRegion = null;
                    equHis.Dispose();
                    equHis = null;
                    equHis2.Dispose();
                    equHis2 = null;
                    region.Dispose();
                    region = null;
                    connectRegion.Dispose();
                    connectRegion = null;
                    selecttion.Dispose();
                    selecttion = null;
                }
                reg1.Dispose();
                reg1 = null;
                reg2.Dispose();
                reg2 = null;
                rst = true;
            }
            catch (Exception ex)
            {

                AppLog.Error("FindGrayDefect Error:" + ex.ToString());
            }
            // Set outside the try, so the elapsed time is recorded even when an error was logged.
            defectData.ProcTime = time.GetTime();
            return rst;
        }
        /// <summary>
        /// Maps a bounding box from image coordinates into a sizeW×sizeH window centred on
        /// (centerRow,centerCol), pads it by 50 pixels on each side and clamps it to the window.
        /// For example, centre (500,600) with 400×300 gives origin (350,400), and box
        /// 400,450–420,470 becomes 0,0–120,120.
        /// </summary>
        private void GetCropPoints(double row1, double col1, double row2, double col2, double centerRow, double centerCol, int sizeW, int sizeH, out int newRow1, out int newCol1, out int newRow2, out int newCol2)
        {
            newRow1 = 0;
            newCol1 = 0;
            newRow2 = 0;
            newCol2 = 0;

            // Top-left of the window in image coordinates: x is the row offset and y is the column
            // offset, each half the window size before the centre.
            int x = (int)centerRow - (sizeH / 2);
            int y = (int)centerCol - (sizeW / 2);

            // Shifts the box into window coordinates and pads it. Negative starts are clamped to
            // 0, so a box near the window edge loses only the padding that falls outside.
            newRow1 = (int)row1 - x - 50;
            if (newRow1 < 0) newRow1 = 0;
            newCol1 = (int)col1 - y - 50;
            if (newCol1 < 0) newCol1 = 0;

            // Ends are clamped to the window size, so the padded box never extends past sizeH rows
            // or sizeW columns.
            newRow2 = (int)row2 - x + 50;
            if (newRow2 > sizeH) newRow2 = sizeH;
            newCol2 = (int)col2 - y + 50;
            if (newCol2 > sizeW) newCol2 = sizeW;

        }
    }
}

/*
 * Holds the measurements of one detected particle: its HALCON region, centre, size, area, angle,
 * diameter and gray statistics, each with a Chinese display caption for UI grids. Dispose releases
 * only the region; the numbers stay readable after it.
 */
using System;
using System.Text.Json.Serialization;
using HalconDotNet;
using Newtonsoft.Json;

namespace Sense.Algorithm.Silicon
{
    public class ParticleResult:IDisposable
    {
        /// <summary>
        /// Both JSON libraries skip the region, so a serialized particle carries only numbers. A
        /// particle read back from JSON has a null HRegion.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public HRegion HRegion { get; set; }

        [System.ComponentModel.DisplayName("中心X")]
        public int X { get; set; }

        [System.ComponentModel.DisplayName("中心Y")]
        public int Y { get; set; }

        [System.ComponentModel.DisplayName("宽度")]
        public int Width { get; set; }

        [System.ComponentModel.DisplayName("高度")]
        public int Height { get; set; }

        [System.ComponentModel.DisplayName("面积")]
        public int Area { get; set; }

        [System.ComponentModel.DisplayName("角度")]
        public double Angle { get; set; }

        [System.ComponentModel.DisplayName("直径")]
        public double Diameter { get; set; }

        [System.ComponentModel.DisplayName("平均灰度")]
        public int MeanGray { get; set; }

        [System.ComponentModel.DisplayName("最大灰度")]
        public int GrayMax { get; set; }
        [System.ComponentModel.DisplayName("最小灰度")]
        public int GrayMin { get; set; }

        [System.ComponentModel.DisplayName("灰度范围")]
        public int GrayRange { get; set; }

        [System.ComponentModel.DisplayName("灰度累加")]
        public int GrayAddUp { get; set; }

        [System.ComponentModel.DisplayName("灰度能量")]
        public int GrayEnergy { get; set; }

        public void Dispose()
        {
            HRegion?.Dispose();
        }
    }
}

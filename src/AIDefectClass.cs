namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// AI检测类别对应的产品缺陷（appconfig.xml 的 AIDefects）
    /// </summary>
    public class AIDefectClass
    {
        /// <summary>
        /// AI类别ID，对应 AIDetectInfo.obj_id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 产品缺陷ID
        /// </summary>
        public int DefectID { get; set; }

        /// <summary>
        /// 为真时不合并到芯片
        /// </summary>
        public bool SingleLine { get; set; }
    }
}

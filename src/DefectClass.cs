namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 产品的一个NG缺陷类别（product.xml 的 NGClasses）
    /// </summary>
    public class DefectClass
    {
        public int ID { get; set; }

        /// <summary>
        /// "OK" 为良品类别；按子串查找 Mark点、双胞
        /// </summary>
        public string DefectName { get; set; } = "";

        /// <summary>
        /// 显示颜色 "#RRGGBB"
        /// </summary>
        public string Color { get; set; }

        public string ReportID { get; set; }

        /// <summary>
        /// 缺陷等级，越小越优先；0为未设置
        /// </summary>
        public int NGLevel { get; set; }
    }
}

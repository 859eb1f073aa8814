/*
 * Gives DalvarixType an XML root name and a file path that is left out of serialization.
 */
using System.Xml.Serialization;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 一个晶圆型号的配置文件，根节点 DalvarixTypeConfigs
    /// </summary>
    [XmlRoot("DalvarixTypeConfigs")]
    public class DalvarixTypeConfigs : DalvarixType
    {
        [XmlIgnore]
        public string filepath { get; set; }
    }
}

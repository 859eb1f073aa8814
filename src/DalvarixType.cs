/*
 * Holds one XML-serialized setting: five light-mode switches, an AI id and a name, each stored
 * under an element named like its property. Only the first switch starts on. XmlSerializer builds
 * the object with its field initializers, so a document that leaves out an element keeps these
 * starting values.
 */
using System.Xml.Serialization;

namespace Sense.Algorithm.Silicon
{
    public class DalvarixType
    {
        /// <summary>
        /// This is the only switch that defaults to true; the other four start false.
        /// </summary>
        private bool _isLightModeEnable1 = true;
        private bool _isLightModeEnable2;
        private bool _isLightModeEnable3;
        private bool _isLightModeEnable4;
        private bool _isLightModeEnable5;
        private int _aiId;
        private string _dalvarixName;
        [XmlElement(ElementName = "IsLightModeEnable1")]
        public bool IsLightModeEnable1
        {
            get { return _isLightModeEnable1; }
            set { _isLightModeEnable1 = value; }
        }

        [XmlElement(ElementName = "IsLightModeEnable2")]
        public bool IsLightModeEnable2
        {
            get { return _isLightModeEnable2; }
            set { _isLightModeEnable2 = value; }
        }
        [XmlElement(ElementName = "IsLightModeEnable3")]
        public bool IsLightModeEnable3
        {
            get { return _isLightModeEnable3; }
            set { _isLightModeEnable3 = value; }
        }
        [XmlElement(ElementName = "IsLightModeEnable4")]
        public bool IsLightModeEnable4
        {
            get { return _isLightModeEnable4; }
            set { _isLightModeEnable4 = value; }
        }
        [XmlElement(ElementName = "IsLightModeEnable5")]
        public bool IsLightModeEnable5
        {
            get { return _isLightModeEnable5; }
            set { _isLightModeEnable5 = value; }
        }
        [XmlElement(ElementName = "AiId")]
        public int AiId
        {
            get { return _aiId; }
            set { _aiId = value; }
        }
        /// <summary>
        /// Renaming a property leaves the XML unchanged as long as its ElementName stays, so files
        /// saved earlier still load.
        /// </summary>
        [XmlElement(ElementName = "DalvarixName")]
        public string DalvarixName
        {
            get { return _dalvarixName; }
            set { _dalvarixName = value; }
        }
    }
}

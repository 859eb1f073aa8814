/*
 * Converts objects to and from XML text with XmlSerializer, and saves or loads them as files.
 * SaveSettings and ReadSettings are the file-level pair and go through SerializeObj and
 * DeseriaLizeObj.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
namespace Sense.Algorithm.Silicon
{
    public static class Xmlhelper
    {
        /// <summary>
        /// xml转换为类
        /// </summary>
        public static T DeseriaLizeObj<T>(string xml)
        {
           
            XmlSerializer xs = new XmlSerializer(typeof(T));
            StringReader sr = new StringReader(xml);
            // Throws InvalidOperationException when the text is not valid XML for T.
            var result = (T)xs.Deserialize(sr);
            sr.Close();
            return result;
        }
        /// <summary>
        /// 类转换为xml
        /// </summary>
        public static string SerializeObj<T>(T t)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            StringWriter mem = new StringWriter();
            xs.Serialize(mem, t);
            return mem.ToString();
        }
        /// <summary>
        /// 保存配置xml
        /// </summary>
        public static void SaveSettings<T>(T sd, string path)
        {
            string strxml= SerializeObj<T>(sd);
            // FileMode.Create replaces an existing file's contents, and WriteLine adds a trailing
            // line break after the XML.
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fileStream);
            sw.WriteLine(strxml);
            sw.Close();
            fileStream.Close();
        }
        /// <summary>
        /// 读取配置xml
        /// </summary>
        public static T ReadSettings<T>(string path)
        {
            // A missing file throws FileNotFoundException here.
            StreamReader sr = new StreamReader(path, Encoding.UTF8);
            String line;
            string strxml = "";
            // Lines are joined with "\n", which is how the XML reader sees any line break.
            while ((line = sr.ReadLine()) != null)
            {
                strxml = strxml + line + "\n";
            }
            sr.Close();
            return DeseriaLizeObj<T>(strxml);
        }
        
    }
}

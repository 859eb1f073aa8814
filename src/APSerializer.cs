/*
 * Saves an object of type T to an XML file with XmlSerializer and reads it back, with overloads
 * that set a default namespace on the serializer. Writing opens the file with FileMode.Create, so
 * an existing file is truncated. A file written with a namespace has to be read with the same
 * namespace for the root element to match.
 */
using System.IO;
using System.Xml.Serialization;

namespace Sense.Algorithm.Silicon
{
    public class APSerializer
    {
        public static void XmlSerialize<T>(T obj, string filePath, string nameSpace)  //序列化(无默认命名空间)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), nameSpace);

            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                xmlSerializer.Serialize(sw, obj);
            }
        }
        /// <summary>
        /// Any XML or type mismatch surfaces as an exception from Deserialize; nothing is caught
        /// here.
        /// </summary>
        public static T XmlDeserialize<T>(string filePath, string nameSpace)  //反序列化(无默认命名空间)
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T), nameSpace);
                return (T)xmlSerializer.Deserialize(sr);
            }

        }
        public static void XmlSerialize<T>(T obj, string filePath) //序列化
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                xmlSerializer.Serialize(sw, obj);
            }
        }
        public static T XmlDeserialize<T>(string filePath) //反序列化
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(sr);
            }
        }
    }
}

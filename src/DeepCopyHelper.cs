/*
 * Copies an object by serializing it with Xmlhelper and reading the result back.
 */
namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 通过 XmlSerializer 深拷贝
    /// </summary>
    public static class DeepCopyHelper
    {
        public static T DeepCopyWithXmlSerializer<T>(T obj)
        {
            return Xmlhelper.DeseriaLizeObj<T>(Xmlhelper.SerializeObj<T>(obj));
        }
    }
}

/*
 * Every member does nothing here: Read and Write return 1 and leave buf untouched, and Close has
 * an empty body.
 */
namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 共享内存块；未创建时读写返回1（未初始化），关闭不做任何事
    /// </summary>
    public class ShareMemoryHelper
    {
        public int Read(ref byte[] buf, int addr, int size)
        {
            return 1;
        }

        public int Write(byte[] buf, int addr, int size)
        {
            return 1;
        }

        public void Close()
        {
        }
    }
}

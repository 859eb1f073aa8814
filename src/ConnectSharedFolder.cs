namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 共享磁盘连接（BLL 只创建它）
    /// </summary>
    public class ConnectSharedFolder
    {
    }
}

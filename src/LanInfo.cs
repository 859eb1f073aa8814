/*
 * Groups the shared-disk host's account name, password and address with an XML file name. The
 * class-level TypeConverter lets a property editor show it as an expandable node, as used for
 * AppCfgInfo.lanPort.
 */
using System.ComponentModel;
using System.Xml.Serialization;


using Sense.Common;

namespace Sense.Algorithm.Silicon
{
    /// <summary>
    /// 网络端口
    /// </summary>
    [TypeConverter(typeof(LanInfoConverter))]
    [Description("展开查看网口信息")]
    [DisplayName("网口信息")]
    public class LanInfo
    { 
        public string xmlName { get; set; } = ".../config_socket.xml";


        [Category("共享磁盘连接信息")]
        [Description("主机账户/用户名")]
        [DisplayName("主机用户名")]
        public string AccountName { get; set; } = "Admin";

        [Category("共享磁盘连接信息")]
        [Description("主机账户的密码")]
        [DisplayName("主机密码")]
        public string PassWord { get; set; } = "<password>";

        [Category("共享磁盘连接信息")]
        [Description("主机IP地址")]
        [DisplayName("主机IP地址")]
        public string Address { get; set; } = "192.168.10.11";
    }
}

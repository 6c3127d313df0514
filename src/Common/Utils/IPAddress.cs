using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DalveVan.UI.Common.Utils
{
    /// <summary>
    /// 本机IP
    /// </summary>
    public class IPAddress
    {
        /// <summary>
        /// 本机已连通网卡的IPv4地址；没有时返回空字符串
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                return address == null ? string.Empty : address.Address.ToString();
            }
            catch (NetworkInformationException)
            {
                return string.Empty;
            }
        }
    }
}

using System.Linq;
using System.Net.NetworkInformation;

namespace Dalrotia.VPN.NativeBinding.OSX
{
    public class SystemUtilities
    {
        /// <summary>
        /// Bytes received plus sent on the named interface; 0 where there is no such interface.
        /// </summary>
        public ulong GetTrafficForInterface(string name)
        {
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == name);
            if (networkInterface == null)
            {
                return 0;
            }
            var statistics = networkInterface.GetIPStatistics();
            return (ulong) (statistics.BytesReceived + statistics.BytesSent);
        }
    }
}

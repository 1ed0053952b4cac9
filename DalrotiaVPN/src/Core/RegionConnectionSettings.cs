/*
 * The server host that IVpnConnector.Connect is given.
 */
namespace Dalrotia.VPN.Core
{
    public class RegionConnectionSettings
    {
        public string Host { get; set; }
    }
}

/*
 * Lists the connection states that IVpnConnector.Status reports.
 */
namespace Dalrotia.VPN.Core
{
    public enum VpnStatus
    {
        On,
        Connecting,
        Protected,
        Disconnecting
    }
}

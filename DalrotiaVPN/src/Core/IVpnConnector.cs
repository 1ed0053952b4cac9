/*
 * Contract for the VPN connection. The example connects with a host and credentials and prints
 * Status on each StateChanged.
 */
using System;
using System.Threading.Tasks;

namespace Dalrotia.VPN.Core
{
    public interface IVpnConnector
    {
        VpnStatus Status { get; }

        event EventHandler<EventArgs> StateChanged;

        Task Connect(RegionConnectionSettings connectionSettings, string user, string password);

        Task Disconnect();
    }
}

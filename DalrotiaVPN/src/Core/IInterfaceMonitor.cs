/*
 * Contract for tunnel traffic. The example subscribes to TunTrafficChanged, then calls
 * RefreshTunName and GetTunTraffic.
 */
using System;
using Dalrotia.Messaging;

namespace Dalrotia.VPN.Core
{
    public interface IInterfaceMonitor
    {
        event EventHandler<EventArgs<ulong>> TunTrafficChanged;

        void RefreshTunName();

        void GetTunTraffic();
    }
}

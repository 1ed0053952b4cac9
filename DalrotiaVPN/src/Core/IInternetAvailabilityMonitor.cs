/*
 * Contract for internet availability, with an event raised when a connection appears.
 */
using System;

namespace Dalrotia.VPN.Core
{
    public interface IInternetAvailabilityMonitor
    {
        bool IsInternetAvailable { get; }

        event EventHandler InternetConnected;
    }
}

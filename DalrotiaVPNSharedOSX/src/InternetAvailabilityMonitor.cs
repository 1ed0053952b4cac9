/*
 * Tracks whether the host of the configured "vpn_api" URL is reachable, using SystemConfiguration
 * reachability. The constructor records the starting state and schedules change callbacks on the
 * current run loop. OnChange re-reads IsInternetAvailable and raises InternetConnected only when
 * the state changes from unreachable to reachable.
 */
using System;
using System.Net;
using Dalrotia.VPN.Core;
using CoreFoundation;
using Serilog;
using SystemConfiguration;

namespace Dalrotia.VPN.Shared.OSX
{
    public class InternetAvailabilityMonitor : IInternetAvailabilityMonitor
    {
        NetworkReachability reachabilityMonitor;

        public bool IsInternetAvailable
        {
            get
            {
                NetworkReachabilityFlags flags;
                // When the flags cannot be read, the host counts as unreachable.
                if (!reachabilityMonitor.TryGetFlags(out flags))
                {
                    return false;
                }
                return flags.HasFlag(NetworkReachabilityFlags.Reachable);
            }
        }

        public event EventHandler InternetConnected;

        bool previousInternetState = false;

        public InternetAvailabilityMonitor()
        {
            var settings = DiContainer.Resolve<ISettings>();
            // An empty or malformed setting makes the Uri constructor throw, so construction
            // fails.
            var baseUri = new Uri(settings.Get("vpn_api", ""));
            reachabilityMonitor = new NetworkReachability(baseUri.Host);

            previousInternetState = IsInternetAvailable;

            reachabilityMonitor.SetNotification(OnChange);
            // Callbacks arrive only while the run loop that was current at construction keeps
            // running.
            reachabilityMonitor.Schedule(CFRunLoop.Current, CFRunLoop.ModeDefault);
        }

        void OnChange(NetworkReachabilityFlags flags)
        {
            // The flags passed in are ignored; the state is queried again through
            // IsInternetAvailable.
            Log.Debug(string.Format("Internet state changed to {0} from {1}", IsInternetAvailable, previousInternetState));

            // A zero refresh timeout keeps later requests from reusing DNS results cached before
            // the network change.
            ServicePointManager.DnsRefreshTimeout = 0;

            // For example, false then true raises InternetConnected, while true then true raises
            // nothing.
            if (IsInternetAvailable && !previousInternetState)
            {
                Log.Debug("Notify all addicts that internet is connected now");
                InternetConnected?.Invoke(this, EventArgs.Empty);
            }
            previousInternetState = IsInternetAvailable;
        }
    }
}

// Stand-in for macOS's SystemConfiguration framework: a host is reachable where its name resolves
// and a network interface is up. Once scheduled, it checks every half second in the background.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CoreFoundation;
using Foundation;

namespace SystemConfiguration
{
    [Flags]
    public enum NetworkReachabilityFlags
    {
        Reachable = 2
    }

    public class NetworkReachability
    {
        public delegate void Notification(NetworkReachabilityFlags flags);

        private readonly string host;
        private Notification notification;

        public NetworkReachability(string host)
        {
            this.host = host;
        }

        public bool TryGetFlags(out NetworkReachabilityFlags flags)
        {
            flags = 0;
            try
            {
                if (Dns.GetHostAddresses(host).Length > 0 &&
                    NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up))
                {
                    flags = NetworkReachabilityFlags.Reachable;
                }
            }
            catch (Exception)
            {
                // a name that doesn't resolve is not reachable
            }
            return true;
        }

        public void SetNotification(Notification callback)
        {
            notification = callback;
        }

        public bool Schedule(CFRunLoop runLoop, NSString mode)
        {
            Task.Run(async () =>
            {
                NetworkReachabilityFlags? last = null;
                while (true)
                {
                    await Task.Delay(500);
                    TryGetFlags(out var flags);
                    if (flags != last)
                    {
                        last = flags;
                        notification?.Invoke(flags);
                    }
                }
            });
            return true;
        }
    }
}

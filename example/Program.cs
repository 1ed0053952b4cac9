/*
 * Registers the host implementations in DiContainer before anything resolves them, then runs one
 * cycle. It refreshes with the login code, connects to the given host with the access token as
 * password, reads tunnel traffic once and disconnects.
 */
using System;
using System.Threading.Tasks;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Shared.OSX;

namespace Dalrotia.VPN.Example
{
    /// <summary>
    /// Does the host app's part: registers the macOS classes, logs in, connects and disconnects.
    /// Usage: dotnet run --project example -- LOGIN_CODE VPN_HOST
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // These registrations come before any Resolve. Resolving a contract that nobody
            // registered creates and caches an instance of the class exported for it, or null.
            DiContainer.Register<ISettings>(new Settings());
            DiContainer.Register<IProductSettings>(new ProductSettings());
            DiContainer.Register<IInternetAvailabilityMonitor>(new InternetAvailabilityMonitor());
            DiContainer.Register<IInterfaceMonitor>(new InterfaceMonitor());
            DiContainer.Register<IStoreClient>(new StoreClient());
            DiContainer.Register<IUserNotificationCenter>(new UserNotificationCenter());
            DiContainer.Register<IVpnConnector>(new OsxVpnConnector(Environment.MachineName));
            Logger.Initialize("vpn.log");

            // IOAuth is not registered above. It comes from a class marked
            // [Export(typeof(IOAuth))], created on this first Resolve; with no such class, oAuth
            // is null and the next line throws.
            var oAuth = DiContainer.Resolve<IOAuth>();
            // args[0] is the login code and args[1] the VPN host. With fewer arguments this line
            // or the Connect call throws IndexOutOfRangeException.
            await oAuth.Refresh(args[0]);
            Console.WriteLine("Access token: " + oAuth.AccessToken);

            var connector = DiContainer.Resolve<IVpnConnector>();
            connector.StateChanged += (sender, e) => Console.WriteLine("VPN status: " + connector.Status);
            await connector.Connect(new RegionConnectionSettings { Host = args[1] }, "user", oAuth.AccessToken);

            var interfaceMonitor = DiContainer.Resolve<IInterfaceMonitor>();
            // The handler is attached before RefreshTunName and GetTunTraffic, so a change they
            // raise is printed.
            interfaceMonitor.TunTrafficChanged += (sender, e) => Console.WriteLine($"Tunnel traffic: {e.Value} bytes");
            interfaceMonitor.RefreshTunName();
            interfaceMonitor.GetTunTraffic();

            await connector.Disconnect();
        }
    }
}

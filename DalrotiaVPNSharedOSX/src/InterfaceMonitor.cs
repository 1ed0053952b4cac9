/*
 * Reports traffic on the tunnel interface whose name another process writes to a fixed file under
 * /tmp. RefreshTunName must run first to load that name into the shared interfaceName field.
 * GetTunTraffic then asks the native SystemUtilities for that interface's traffic count and raises
 * TunTrafficChanged with it. It does nothing while no name is loaded.
 */
using System.IO;
using Dalrotia.Messaging;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.NativeBinding.OSX;
using Foundation;
using Serilog;

namespace Dalrotia.VPN.Shared.OSX
{
    public class InterfaceMonitor : IInterfaceMonitor
    {
        
        private string interfaceName;
        private const string tunInterfaceNameFile = "/tmp/.phantomTunName";


        public static bool TunInterfaceFileExists()
        {
            return File.Exists(tunInterfaceNameFile);
        }

        public void RefreshTunName()
        {
            // check if file exists
            if (!TunInterfaceFileExists())
            {
                return;
            }
           
            // Each line overwrites interfaceName, so only the last line counts. An empty file
            // leaves the previous name in place, and a blank last line sets it to empty, which
            // makes GetTunTraffic skip.
            var lines = File.ReadLines(tunInterfaceNameFile);
            foreach (var line in lines)
            {
                interfaceName = line.Trim();
            }
            Log.Debug("selected default interface " + interfaceName);
        }

        public event System.EventHandler<EventArgs<ulong>> TunTrafficChanged;

        public void GetTunTraffic()
        {
            if (string.IsNullOrEmpty(interfaceName))
            {
                return;
            }
            var tunTraffic = new SystemUtilities().GetTrafficForInterface(interfaceName);
            TunTrafficChanged?.Invoke(this, new EventArgs<ulong>(tunTraffic));
        }
    }
}

using Foundation;
using NetworkExtension;
using ObjCRuntime;

namespace Dalrotia.VPN.NativeBinding.OSX
{
    public class VPNManager
    {
        /// <summary>
        /// Saves an enabled IKEv2 profile for the host, then performs the selector on the target.
        /// </summary>
        public void CreateVpnProfile(string host, string user, string password, NSObject target, Selector selector)
        {
            var manager = NEVpnManager.SharedManager;
            manager.LoadFromPreferences(loadError =>
            {
                manager.ProtocolConfiguration = new NEVpnProtocolIke2
                {
                    ServerAddress = host,
                    LocalIdentifier = user + ":" + password + "@phantom.vpn.example"
                };
                manager.Enabled = true;
                manager.SaveToPreferences(saveError => target.PerformSelector(selector));
            });
        }
    }
}

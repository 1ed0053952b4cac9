/*
 * Drives an IKEv2 VPN through the shared NEVpnManager and reports its state changes. The
 * constructor subscribes to connection status notifications and loads the saved preferences to
 * learn whether a profile is enabled. Connect takes one of two paths. It either has the native
 * VPNManager create a profile, passing this object and the exported initiateConnection selector,
 * or it updates the saved profile's credentials and server, saves it, and then starts the tunnel.
 * OnVpnStateChange maps each system status to a VpnStatus and raises StateChanged.
 */
using System;
using System.Threading.Tasks;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.NativeBinding.OSX;
using Foundation;
using NetworkExtension;
using ObjCRuntime;
using Serilog;

namespace Dalrotia.VPN.Shared.OSX
{
    public class OsxVpnConnector : NSObject, IVpnConnector
    {
        private const string InitiateConnectionSelectorName = "initiateConnection";
        /// <summary>
        /// This string must match the Export attribute on InitiateConnection so that the selector
        /// resolves to that method.
        /// </summary>
        private static readonly Selector InitiateConnectionSelector = new Selector(InitiateConnectionSelectorName);

        private readonly string deviceId;
        /// <summary>
        /// This is set only by the asynchronous preference load in the constructor. A Connect call
        /// made before that callback runs sees false and takes the profile-creation path.
        /// </summary>
        private bool isProfileEnabled = false;

        /// <summary>
        /// Starts as On, the same value the status mapping uses for Disconnected.
        /// </summary>
        public VpnStatus Status { get; set; } = VpnStatus.On;

        private VPNManager vpn = new VPNManager();

        public OsxVpnConnector(string deviceId)
        {
            this.deviceId = deviceId;
            Log.Information("Device ID: " + this.deviceId);

            NSNotificationCenter.DefaultCenter.AddObserver(NEVpnConnection.StatusDidChangeNotification, OnVpnStateChange);

            NEVpnManager.SharedManager.LoadFromPreferences(
                        loadError =>
                        {
                            isProfileEnabled = NEVpnManager.SharedManager.Enabled;
                        });
        }


        public event EventHandler<EventArgs> StateChanged;

        public async Task Connect(
            RegionConnectionSettings connectionSettings,
            string user,
            string password)
        {
            if (!isProfileEnabled)
            {
                // The tunnel is not started here. This object and InitiateConnectionSelector are
                // handed over as the callback target instead.
                vpn.CreateVpnProfile(connectionSettings.Host, user, password, this, InitiateConnectionSelector);
            }
            else
            {
                // The preferences are reloaded so the edits below apply to the current saved
                // configuration.
                NEVpnManager.SharedManager.LoadFromPreferences(
                    loadError =>
                    {
                        var ikev2Settings = NEVpnManager.SharedManager.ProtocolConfiguration as NEVpnProtocolIke2;
                        // The credentials travel in the local identifier as "user:password@"
                        // followed by a fixed domain.
                        ikev2Settings.LocalIdentifier = user + ":" + password + "@phantom.vpn.example";
                        ikev2Settings.ServerAddress = connectionSettings.Host;

                        // The tunnel starts only from the save callback, so it uses the updated
                        // server and identifier.
                        NEVpnManager.SharedManager.SaveToPreferences(saveError =>
                        {
                            InitiateConnection();
                        });
                    });
            }
        }

        public async Task Disconnect()
        {
            NEVpnManager.SharedManager.Connection.StopVpnTunnel();
        }

        [Export(InitiateConnectionSelectorName)]
        private void InitiateConnection()
        {
            NSError error;
            // After a first failure, the configuration is reloaded and saved once and the start is
            // tried again. A second failure is only logged: no exception or StateChanged comes
            // from here.
            if (!NEVpnManager.SharedManager.Connection.StartVpnTunnel(out error))
            {
                // Means that one of configuration properties are not valid. We need save configuration to fix it
                NEVpnManager.SharedManager.LoadFromPreferences(
                    loadError =>
                    {
                        NEVpnManager.SharedManager.SaveToPreferences(saveError =>
                        {
                            if (!NEVpnManager.SharedManager.Connection.StartVpnTunnel(out error))
                            {
                                Log.Error("NEVpnManager.SharedManager.Connection.StartVpnTunnel failed. Error : {0}", error.LocalizedDescription);
                            }
                        });
                    });
            }
        }

        private void OnVpnStateChange(NSNotification notification)
        {
            // Statuses not listed here, such as Invalid or Reasserting, leave Status unchanged,
            // but StateChanged is still raised.
            switch (NEVpnManager.SharedManager.Connection.Status)
            {
                case NEVpnStatus.Connected:
                    Status = VpnStatus.Protected;
                    break;
                case NEVpnStatus.Disconnected:
                    Status = VpnStatus.On;
                    break;
                case NEVpnStatus.Connecting:
                    Status = VpnStatus.Connecting;
                    break;
                case NEVpnStatus.Disconnecting:
                    Status = VpnStatus.Disconnecting;
                    break;
            }
            // The event args are null, so subscribers read Status instead.
            StateChanged?.Invoke(this, null);
        }
    }
}

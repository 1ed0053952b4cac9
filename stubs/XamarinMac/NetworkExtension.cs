// Stand-in for macOS's NetworkExtension framework. It makes no tunnel: the shared manager keeps its
// saved preferences in memory, and the connection only moves through its states, posting each
// change on NSNotificationCenter.DefaultCenter.
using System;
using Foundation;

namespace NetworkExtension
{
    public enum NEVpnStatus
    {
        Invalid,
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public class NEVpnProtocol
    {
        public string ServerAddress { get; set; }

        internal NEVpnProtocol Copy() => (NEVpnProtocol) MemberwiseClone();
    }

    public class NEVpnProtocolIke2 : NEVpnProtocol
    {
        public string LocalIdentifier { get; set; }
    }

    public class NEVpnManager
    {
        private bool savedEnabled;
        private NEVpnProtocol savedProtocol;

        private NEVpnManager()
        {
            Connection = new NEVpnConnection(this);
        }

        public static NEVpnManager SharedManager { get; } = new NEVpnManager();

        public bool Enabled { get; set; }

        public NEVpnProtocol ProtocolConfiguration { get; set; }

        public NEVpnConnection Connection { get; }

        internal bool SavedProfileIsValid => savedEnabled && !string.IsNullOrEmpty(savedProtocol?.ServerAddress);

        public void LoadFromPreferences(Action<NSError> completionHandler)
        {
            lock (this)
            {
                Enabled = savedEnabled;
                ProtocolConfiguration = savedProtocol?.Copy();
            }
            // The handler runs at once on the calling thread with no error, before the method
            // returns. On macOS it is called later, asynchronously.
            completionHandler(null);
        }

        public void SaveToPreferences(Action<NSError> completionHandler)
        {
            lock (this)
            {
                savedEnabled = Enabled;
                savedProtocol = ProtocolConfiguration?.Copy();
            }
            completionHandler(null);
        }
    }

    public class NEVpnConnection : NSObject
    {
        private readonly NEVpnManager manager;

        internal NEVpnConnection(NEVpnManager manager)
        {
            this.manager = manager;
        }

        public static NSString StatusDidChangeNotification { get; } = new NSString("NEVPNStatusDidChangeNotification");

        public NEVpnStatus Status { get; private set; } = NEVpnStatus.Disconnected;

        public bool StartVpnTunnel(out NSError error)
        {
            if (!manager.SavedProfileIsValid)
            {
                error = new NSError("The VPN configuration is not enabled or has no server address.");
                return false;
            }
            error = null;
            // Both status changes are posted before this call returns. On macOS they arrive later,
            // asynchronously.
            ChangeStatus(NEVpnStatus.Connecting);
            ChangeStatus(NEVpnStatus.Connected);
            return true;
        }

        public void StopVpnTunnel()
        {
            ChangeStatus(NEVpnStatus.Disconnecting);
            ChangeStatus(NEVpnStatus.Disconnected);
        }

        private void ChangeStatus(NEVpnStatus status)
        {
            Status = status;
            NSNotificationCenter.DefaultCenter.PostNotificationName(StatusDidChangeNotification.ToString());
        }
    }
}

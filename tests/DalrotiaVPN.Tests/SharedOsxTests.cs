/*
 * Tests the shared macOS services reached through DiContainer: settings, product settings,
 * logging, interface traffic, internet availability, VPN connection, store purchases and
 * notifications. The tests read or change process-wide state: container registrations, the UI
 * culture, environment variables, Log.Logger, a file under /tmp, and static test hooks on
 * SKProductsRequest and SKPaymentQueue. Parallel test runs are therefore turned off for the
 * assembly. The constructor re-registers the common services before each test, and finally blocks
 * put the culture, variables and settings back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Shared.OSX;
using Foundation;
using NetworkExtension;
using Serilog;
using ILogEventSink = Serilog.Core.ILogEventSink;
using Serilog.Events;
using StoreKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrotia.VPN.Tests
{
    public class SharedOsxTests
    {
        /// <summary>
        /// Created on first use and then shared, so every test instance registers the same monitor
        /// instead of building a new one.
        /// </summary>
        private static readonly Lazy<InternetAvailabilityMonitor> Monitor = new Lazy<InternetAvailabilityMonitor>(() => new InternetAvailabilityMonitor());

        public SharedOsxTests()
        {
            // Runs before every test and replaces whatever a previous test registered, such as
            // OfflineMonitor.
            DiContainer.Register<ISettings>(new Settings());
            DiContainer.Register<IProductSettings>(new ProductSettings());
            DiContainer.Register<IInternetAvailabilityMonitor>(Monitor.Value);
        }

        [Fact]
        public void SettingsGiveDefaultsAndKeepSetValues()
        {
            var settings = DiContainer.Resolve<ISettings>();
            Assert.Equal("http://localhost:5080/", settings.Get("vpn_api"));
            settings.Set("region", "de");
            Assert.Equal("de", settings.Get("region"));
            Assert.Equal("none", settings.Get("unknown_key", "none"));
        }

        [Fact]
        public void ProductSettingsGiveBackendLanguageVersionAndDataFile()
        {
            var productSettings = DiContainer.Resolve<IProductSettings>();
            var original = CultureInfo.CurrentUICulture;
            // Sets the culture first and reads ProductLanguage afterwards, so each call sees the
            // culture it was given.
            string LanguageFor(string culture)
            {
                CultureInfo.CurrentUICulture = new CultureInfo(culture);
                return productSettings.ProductLanguage;
            }
            try
            {
                // Without a sandboxed device, regional variants map to one locale per language:
                // Portuguese to pt-BR, Simplified and Traditional Chinese to zh-CN and zh-TW,
                // French to fr-FR.
                Assert.Equal("pt-BR", LanguageFor("pt-PT"));
                Assert.Equal("zh-CN", LanguageFor("zh-Hans-SG"));
                Assert.Equal("zh-TW", LanguageFor("zh-Hant-HK"));
                Assert.Equal("fr-FR", LanguageFor("fr-CA"));
                // Once the device reports sandboxed, German still maps to de-DE, but French falls
                // back to en-US.
                DiContainer.Register<IDevice>(new SandboxedDevice());
                Assert.Equal("de-DE", LanguageFor("de-AT"));
                Assert.Equal("en-US", LanguageFor("fr-CA"));
            }
            finally
            {
                // Unregisters the device and restores the culture so later tests see the defaults.
                DiContainer.Register<IDevice>(null);
                CultureInfo.CurrentUICulture = original;
            }
            Assert.Equal("1.0.1", productSettings.ProductVersion);
            // The data file is an absolute path under /Library/Application Support with the file
            // name appended.
            Assert.Equal("/Library/Application Support/Lanrivex/VPN/vpn.log", productSettings.GetApplicationDataFile("vpn.log"));
        }

        [Fact]
        public void LoggerWritesRollingLogOnlyWhereAppDataExists()
        {
            var before = Log.Logger;
            // With no app data folder set up, Initialize leaves the global logger as it was.
            Logger.Initialize("vpn.log");
            Assert.Same(before, Log.Logger);

            var folder = Directory.CreateTempSubdirectory().FullName;
            // Points the config home at a new temporary folder; with the sandbox container ID also
            // set, Initialize writes its log there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            Environment.SetEnvironmentVariable("APP_SANDBOX_CONTAINER_ID", "test");
            try
            {
                Logger.Initialize("vpn.log");
                Log.Information("logged {Number}", 42);
                // CloseAndFlush writes out buffered events and closes the file before it is read.
                Log.CloseAndFlush();
                // Rolling file names carry a suffix, hence the vpn*.log pattern; exactly one such
                // file must exist.
                Assert.Contains("logged 42", File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "vpn*.log"))));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Environment.SetEnvironmentVariable("APP_SANDBOX_CONTAINER_ID", null);
            }
        }

        [Fact]
        public void InterfaceMonitorReportsTrafficOfLastNamedInterface()
        {
            const string tunNameFile = "/tmp/.phantomTunName";
            var monitor = new InterfaceMonitor();
            var traffic = new List<ulong>();
            monitor.TunTrafficChanged += (sender, args) => traffic.Add(args.Value);

            // With no name file there is no interface to measure, so no event is raised.
            File.Delete(tunNameFile);
            monitor.RefreshTunName();
            monitor.GetTunTraffic();
            Assert.Empty(traffic);

            using (var udp = new UdpClient())
            {
                // Port 9 is the discard port; sending over loopback makes sure its counters are
                // above zero.
                udp.Send(new byte[100], 100, "127.0.0.1", 9);
            }
            // The first listed name matches no interface. The test expects the last one, "lo", to
            // be measured, giving a single event with positive traffic.
            File.WriteAllText(tunNameFile, "no-such-tun\nlo\n");
            try
            {
                monitor.RefreshTunName();
                monitor.GetTunTraffic();
            }
            finally
            {
                // Removed in finally so the next run starts without a name file.
                File.Delete(tunNameFile);
            }
            Assert.True(Assert.Single(traffic) > 0);
        }

        [Fact]
        public async Task InternetAvailabilityFollowsVpnApiHost()
        {
            var monitor = new InternetAvailabilityMonitor();
            var connected = false;
            monitor.InternetConnected += (sender, args) => connected = true;
            Assert.True(monitor.IsInternetAvailable);
            // 1.5 seconds covers three half-second reachability checks; while the host stays
            // reachable, InternetConnected must not fire.
            await Task.Delay(1500);
            Assert.False(connected);

            var settings = DiContainer.Resolve<ISettings>();
            // The .invalid top-level domain never resolves, so a monitor created after this change
            // reports no internet.
            settings.Set("vpn_api", "http://no-such-host.invalid/");
            try
            {
                Assert.False(new InternetAvailabilityMonitor().IsInternetAvailable);
            }
            finally
            {
                // Restores the default host that SettingsGiveDefaultsAndKeepSetValues checks.
                settings.Set("vpn_api", "http://localhost:5080/");
            }
        }

        [Fact]
        public async Task VpnConnectorConnectsUpdatesProfileAndDisconnects()
        {
            var log = new CapturingSink();
            // Replaces the global logger with an in-memory sink so the error from the empty host
            // can be checked.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(log).CreateLogger();
            var first = new OsxVpnConnector("device-1");
            var states = new List<VpnStatus>();
            // Records Status at each StateChanged, giving the order of states.
            first.StateChanged += (sender, args) => states.Add(first.Status);

            await first.Connect(new RegionConnectionSettings { Host = "vpn1.example" }, "user", "secret");
            // A successful connect raises exactly two changes, Connecting and then Protected;
            // after Disconnect the status is On.
            Assert.Equal(new[] { VpnStatus.Connecting, VpnStatus.Protected }, states);
            await first.Disconnect();
            Assert.Equal(VpnStatus.On, first.Status);

            var second = new OsxVpnConnector("device-2");
            await second.Connect(new RegionConnectionSettings { Host = "vpn2.example" }, "user", "secret");
            Assert.Equal(VpnStatus.Protected, second.Status);
            // Reloading the shared manager shows the profile now holds the second connector's
            // host.
            NEVpnManager.SharedManager.LoadFromPreferences(error => { });
            Assert.Equal("vpn2.example", NEVpnManager.SharedManager.ProtocolConfiguration.ServerAddress);
            await second.Disconnect();

            // An empty host does not connect: the status stays On and an error is logged.
            await second.Connect(new RegionConnectionSettings { Host = "" }, "user", "secret");
            Assert.Equal(VpnStatus.On, second.Status);
            Assert.Contains(log.Events, e => e.Level == LogEventLevel.Error);
        }

        [Fact]
        public void StoreClientListsProductsAndPurchasesOnlyWhenPaid()
        {
            // Test products live in static state and stay registered for later tests; each locale
            // sets the currency symbol in the price.
            SKProductsRequest.AddTestProduct("vpn.month", 4.99m, "en-US");
            SKProductsRequest.AddTestProduct("vpn.year", 39.99m, "en-GB");
            var store = new StoreClient();
            ProductCatalogue catalogue = null;
            var purchased = new List<string>();
            var failed = new List<string>();
            store.ProductsChanged += (sender, args) => catalogue = args.Value;
            store.Purchased += (sender, args) => purchased.Add(args.Value);
            store.PurchaseFailed += (sender, args) => failed.Add(args.Value);

            // The answer arrives before the call returns, since catalogue is read straight after;
            // "vpn.unknown" is left out, leaving two prices.
            store.RequestProductData(new List<string> { "vpn.month", "vpn.year", "vpn.unknown" });
            Assert.Equal(new[] { "$4.99", "£39.99" }, catalogue.Catalogue.Select(p => p.Price));

            // Payments fail while TestPaymentsSucceed is false, so only "vpn.year" is bought; the
            // flag is reset in finally.
            store.RequestProductPurchase("vpn.month");
            SKPaymentQueue.TestPaymentsSucceed = true;
            try
            {
                store.RequestProductPurchase("vpn.year");
            }
            finally
            {
                SKPaymentQueue.TestPaymentsSucceed = false;
            }
            store.RequestProductPurchase("vpn.unknown");
            Assert.Equal(new[] { "vpn.month", "vpn.unknown" }, failed);
            Assert.Equal(new[] { "vpn.year" }, purchased);
        }

        [Fact]
        public void StoreClientRetriesProductRequestWhenInternetReturns()
        {
            // Always reports offline; Connect raises InternetConnected on demand, on the calling
            // thread.
            var monitor = new OfflineMonitor();
            // Registered before the StoreClient is built; the constructor puts the shared monitor
            // back for the next test.
            DiContainer.Register<IInternetAvailabilityMonitor>(monitor);
            var store = new StoreClient();
            var changes = 0;
            store.ProductsChanged += (sender, args) => changes++;

            store.RequestProductData(new List<string> { "vpn.week" });
            // While offline, the request raises no ProductsChanged.
            Assert.Equal(0, changes);

            // Added only after the failed request, so the single change after Connect shows that
            // the store asked again.
            SKProductsRequest.AddTestProduct("vpn.week", 1.99m, "en-US");
            monitor.Connect();
            Assert.Equal(1, changes);
        }

        [Fact]
        public void NotificationIsShownWithAppNameAndRunsOnClick()
        {
            var center = new UserNotificationCenter();
            var clicked = false;
            center.Show(new UserNotification { Text = "Connected", OnClick = () => clicked = true });

            var nsCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
            var delivered = Assert.Single(nsCenter.DeliveredNotifications);
            // The title is the app's name, not the notification text.
            Assert.Equal("InvinciBull", delivered.Title);
            // Activating through the center's delegate runs OnClick and removes the notification
            // from the delivered list.
            nsCenter.Delegate.DidActivateNotification(nsCenter, delivered);
            Assert.True(clicked);
            Assert.Empty(nsCenter.DeliveredNotifications);
        }

        /// <summary>
        /// A device that reports sandboxed, which switches the language rules checked above.
        /// </summary>
        private class SandboxedDevice : IDevice
        {
            public bool IsSandboxed() => true;
        }

        private class OfflineMonitor : IInternetAvailabilityMonitor
        {
            public bool IsInternetAvailable => false;

            public event EventHandler InternetConnected;

            public void Connect() => InternetConnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps every emitted event in memory, in the order received.
        /// </summary>
        private class CapturingSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }
    }
}

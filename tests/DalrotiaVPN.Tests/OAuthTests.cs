/*
 * Exercises OAuth against a local TokenServer. Each test points the "oe_api" setting at a server,
 * resolves IOAuth from DiContainer and counts AccessTokenChanged events. The tests then check code
 * exchange, token data parsing, timed refresh, clearing and logout against that count.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalrotia.VPN.Core;
using Dalrotia.VPN.Shared.OSX;
using OeApiServer;
using Xunit;

namespace Dalrotia.VPN.Tests
{
    public class OAuthTests
    {
        /// <summary>
        /// Static, so one server started with 3600 as its expiresIn serves the whole class.
        /// </summary>
        private static readonly string ServerUrl = StartServer(3600);
        private readonly ISettings settings = new Settings();
        private readonly IOAuth oAuth;
        private int changes;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with fresh Settings and
        /// a change count of zero.
        /// </summary>
        public OAuthTests()
        {
            settings.Set("oe_api", ServerUrl);
            DiContainer.Register(settings);
            oAuth = DiContainer.Resolve<IOAuth>();
            oAuth.AccessTokenChanged += (sender, args) => changes++;
        }

        [Fact]
        public async Task LoginCodeIsExchangedForAccessToken()
        {
            var before = oAuth.AccessToken;
            // An empty code must leave the token alone and raise no event.
            await oAuth.Refresh("");
            Assert.Equal(before, oAuth.AccessToken);
            Assert.Equal(0, changes);

            await oAuth.Refresh("code-1");
            Assert.False(string.IsNullOrEmpty(oAuth.AccessToken));
            Assert.NotEqual(before, oAuth.AccessToken);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void AppliedTokenDataChangesTokenOnce()
        {
            var token = Guid.NewGuid().ToString();
            var tokenData = $"{{\"access_token\":\"{token}\",\"refresh_token\":\"r\",\"expires_in\":3600}}";
            oAuth.ApplyTokenData(tokenData);
            // The "null" data and the repeat of identical data must raise no further events; only
            // the first apply counts.
            oAuth.ApplyTokenData("null");
            oAuth.ApplyTokenData(tokenData);
            Assert.Equal(token, oAuth.AccessToken);
            Assert.Equal(1, changes);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedWithRefreshToken()
        {
            // A second server whose expiresIn is 1, so an automatic refresh is expected soon after
            // the first exchange.
            settings.Set("oe_api", StartServer(1));
            var expiring = new OAuth();
            var refreshed = new TaskCompletionSource();
            var tokens = 0;
            expiring.AccessTokenChanged += (sender, args) =>
            {
                // The first change comes from Refresh("code-3") and the second from the automatic
                // refresh; WaitAsync fails the test after ten seconds if the second never arrives.
                if (++tokens == 2)
                {
                    refreshed.TrySetResult();
                }
            };
            await expiring.Refresh("code-3");
            var first = expiring.AccessToken;
            await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.NotEqual(first, expiring.AccessToken);
            expiring.Logout();
            // 1.5 seconds outlasts the 1-second expiry, so a refresh still running after Logout
            // would have shown up here as a new token.
            await Task.Delay(1500);
            Assert.Equal("", expiring.AccessToken);
        }

        [Fact]
        public async Task ClearAndLogoutDropTheSavedToken()
        {
            await oAuth.Refresh("code-4");
            // A fresh OAuth reads the same token, so the token is saved beyond this instance.
            Assert.Equal(oAuth.AccessToken, new OAuth().AccessToken);

            oAuth.Clear();
            Assert.Equal("", oAuth.AccessToken);
            // Clear sets this instance to "" but leaves nothing saved, so a new instance reads
            // null.
            Assert.Null(new OAuth().AccessToken);
            oAuth.Logout();
            Assert.Equal("", oAuth.AccessToken);
            // Three events in all across the refresh, Clear and Logout.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void ContainerGivesOneExportedOAuth()
        {
            Assert.IsType<OAuth>(oAuth);
            // The container hands back the same instance each time.
            Assert.Same(oAuth, DiContainer.Resolve<IOAuth>());
        }

        /// <summary>
        /// Binds port 0 so the OS picks a free port, releases it, starts TokenServer on that port
        /// and returns the base URL.
        /// </summary>
        private static string StartServer(int expiresIn)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            new TokenServer(port, expiresIn).Start();
            return $"http://localhost:{port}/";
        }
    }
}

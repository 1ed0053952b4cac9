/*
 * Keeps an OAuth access token in step with the API client's data and renews it before it expires.
 * Refresh trades a launcher token for tokens. Each response, whether it comes from the client's
 * DataChanged event or from ApplyTokenData, goes through HandleHttpResponse. When the token
 * differs, that method raises AccessTokenChanged and schedules a refresh-token request after
 * expires_in seconds. Clear cancels any scheduled refresh, empties the client and announces an
 * empty token.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.VPN.Shared;
using DiContainer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Dalrotia.VPN.Core
{
    [Export(typeof(IOAuth))]
    public class OAuth : IOAuth
    {
        private readonly IVpnApiClient<JObject> apiClient;
        private CancellationTokenSource refreshCancellation = new CancellationTokenSource();

        public OAuth() : this(new VpnApiClient<JObject>(DiContainer.Resolve<ISettings>(), new HttpClient(),
            $"{VpnSettings.OeApiUrl}oauth/token", "OAuth", null))
        {}

        public OAuth(IVpnApiClient<JObject> apiClient)
        {
            this.apiClient = apiClient;
            // Seeds the token from data the client already holds, so a stored login is visible
            // before any event fires.
            AccessToken = this.apiClient.Data?["access_token"]?.ToString();

            this.apiClient.DataChanged += OnDataChanged; 
        }

        public string AccessToken { get; private set; }

        public event EventHandler<Messaging.EventArgs<string>> AccessTokenChanged;

        public async Task Refresh(string token)
        {
            // A null or empty token sends no request.
            if (!string.IsNullOrEmpty(token))
            {
                await apiClient.Refresh("?grant_type=authorization_code" +
                                        "&client_id=YOUR_CLIENT_ID" +
                                        $"&code=lt-launcher-{token}");
            }
        }

        public void Clear()
        {
            // Stops the pending refresh, so that it does not log the user back in.
            refreshCancellation.Cancel();
            // A fresh source is needed because a cancelled one stays cancelled, and later
            // responses schedule their refreshes with its token.
            refreshCancellation = new CancellationTokenSource();
            apiClient.Clear();
            AccessToken = string.Empty;
            AccessTokenChanged?.Invoke(this, new Messaging.EventArgs<string>(AccessToken));
        }

        private void OnDataChanged(object sender, EventArgs args)
        {
            HandleHttpResponse();
        }

        public void ApplyTokenData(string tokenData)
        {
            HandleHttpResponse(JsonConvert.DeserializeObject<JObject>(tokenData));
        }

        private void HandleHttpResponse()
        {
            HandleHttpResponse(apiClient.Data);
        }

        private void HandleHttpResponse(JObject response)
        {
            if (response == null)
            {
                return;
            }

            if (response["access_token"]?.ToString() != AccessToken)
            {
                // Captured before the refresh is scheduled, so a later Clear cancels this delay.
                var cancellationToken = refreshCancellation.Token;
                AccessToken = response["access_token"]?.ToString();
                AccessTokenChanged?.Invoke(this, new Messaging.EventArgs<string>(AccessToken));
                // expires_in is read as seconds, so 3600 waits 3,600,000 ms before renewing.
                RefreshOnTtl((int) response["expires_in"], response["refresh_token"]?.ToString(), cancellationToken).CatchAll();
            }
        }

        private async Task RefreshOnTtl(int ttlSeconds, string refreshToken, CancellationToken cancellationToken)
        {
            await Task.Delay(ttlSeconds * 1000, cancellationToken);

            await apiClient.Refresh("?grant_type=refresh_token" + "&client_id=YOUR_CLIENT_ID" +
                                    $"&refresh_token={refreshToken}");
            // Reading the client's data again chains the next refresh whenever the new token
            // differs.
            HandleHttpResponse();
        }

        public string GetInAppLoginUrl()
        {
            return null;
        }

        public void Logout()
        {
            Clear();
        }
    }
}

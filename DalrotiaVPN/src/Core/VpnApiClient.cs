/*
 * Restores Data from the JSON last saved under name when constructed. Refresh replaces Data from
 * the server and saves the raw body under the same name. Clear empties both. DataChanged fires
 * only after a Refresh that succeeds.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Dalrotia.VPN.Core
{
    /// <summary>
    /// Fetches JSON from one API url and keeps the last answer in settings under its name.
    /// </summary>
    public class VpnApiClient<T> : IVpnApiClient<T>
    {
        private readonly ISettings settings;
        private readonly HttpClient httpClient;
        private readonly string url;
        private readonly string name;
        private readonly IOAuth oAuth;

        public VpnApiClient(ISettings settings, HttpClient httpClient, string url, string name, IOAuth oAuth)
        {
            this.settings = settings;
            this.httpClient = httpClient;
            this.url = url;
            this.name = name;
            this.oAuth = oAuth;

            // A missing or empty saved value leaves Data at default(T). Clear stores an empty
            // string, so a cleared client starts empty. Saved text that is not valid JSON makes
            // the constructor throw.
            var saved = settings.Get(name);
            if (!string.IsNullOrEmpty(saved))
            {
                Data = JsonConvert.DeserializeObject<T>(saved);
            }
        }

        public T Data { get; private set; }

        public event EventHandler DataChanged;

        public async Task Refresh(string query)
        {
            // The query is appended to url as is, with no separator or escaping, so it must bring
            // its own leading '?' or path part.
            var request = new HttpRequestMessage(HttpMethod.Get, url + query);
            if (oAuth != null)
            {
                // AccessToken is read on each call, so a token that oAuth has refreshed since the
                // last request is used on the next one.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", oAuth.AccessToken);
            }

            var response = await httpClient.SendAsync(request);
            // A non-success status throws HttpRequestException here, before Data or settings
            // change, so the last good answer is kept.
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsStringAsync();

            // A body that fails to deserialize throws here and leaves the stored copy unchanged.
            // Otherwise Data and settings are both updated before DataChanged fires.
            Data = JsonConvert.DeserializeObject<T>(body);
            settings.Set(name, body);
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            // Raises no DataChanged, unlike Refresh.
            Data = default(T);
            settings.Set(name, string.Empty);
        }
    }
}

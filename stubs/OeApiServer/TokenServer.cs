// Stand-in for the OE API's OAuth token endpoint, a sign-in service that can't be had here.
// GET /oauth/token answers new random tokens for grant_type=authorization_code with a code, and
// for grant_type=refresh_token with a refresh token it issued; anything else answers 400.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace OeApiServer
{
    public class TokenServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> refreshTokens = new ConcurrentDictionary<string, bool>();
        private readonly int expiresIn;

        public TokenServer(int port, int expiresIn = 3600)
        {
            this.expiresIn = expiresIn;
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            var grantType = query["grant_type"];
            var valid = context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/oauth/token" &&
                        (grantType == "authorization_code" && !string.IsNullOrEmpty(query["code"]) ||
                         grantType == "refresh_token" && refreshTokens.ContainsKey(query["refresh_token"] ?? ""));
            var body = "{\"error\":\"invalid_grant\"}";
            if (valid)
            {
                var refreshToken = NewToken();
                refreshTokens[refreshToken] = true;
                body = $"{{\"access_token\":\"{NewToken()}\",\"refresh_token\":\"{refreshToken}\"," +
                       $"\"token_type\":\"Bearer\",\"expires_in\":{expiresIn}}}";
            }
            else
            {
                context.Response.StatusCode = 400;
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    }
}

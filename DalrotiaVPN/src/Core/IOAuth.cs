/*
 * Contract for the sign-in token. The example passes a login code to Refresh and then uses
 * AccessToken as the VPN password.
 */
using System;
using System.Threading.Tasks;

namespace Dalrotia.VPN.Core
{
    public interface IOAuth
    {
        string AccessToken { get; }

        event EventHandler<Messaging.EventArgs<string>> AccessTokenChanged;

        Task Refresh(string token);

        void Clear();

        void ApplyTokenData(string tokenData);

        string GetInAppLoginUrl();

        void Logout();
    }
}

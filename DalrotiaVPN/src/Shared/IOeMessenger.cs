using System;
using System.Threading.Tasks;
using Dalrotia.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Dalrotia.VPN.Shared
{
    /// <summary>
    /// Represents OeMessenger service handler, used on platform-specific implementations.
    /// </summary>
    public interface IOeMessenger : IDisposable
    {
        Task<OeMessage> SyncStatus();

        /// <summary>
        /// Each request returns the service's reply as an OeMessage.
        /// </summary>
        Task<OeMessage> RequestGenerateOtlu(string section);

        Task<OeMessage> RequestGenerateAdlu(string section = "login");

        /// <summary>
        /// Asks the service for the token tied to a login token.
        /// </summary>
        Task<OeMessage> PollForToken(string loginToken);

        Task<OeMessage> LoginWithToken(string token);

        void Close();
    }

    /// <summary>
    /// Represents a WebSocket to the OE Service.
    /// </summary>
    public interface IOeWebSocket : IDisposable
    {
        /// <summary>
        /// Sends one message and completes with its reply.
        /// </summary>
        Task<OeMessage> Request(OeMessage request);
        void Close();
    }
}

/*
 * Distinguishes three kinds of messages: requests, responses and notifications.
 */
using DiContainer;
using Newtonsoft.Json;

namespace Dalrotia.VPN.Shared
{
    public enum OeMessageType
    {
        Request,
        Response,
        Notification
    }
}

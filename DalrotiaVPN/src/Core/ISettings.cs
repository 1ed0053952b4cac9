/*
 * Contract for string settings by key. VpnApiClient keeps its last JSON answers here.
 */
namespace Dalrotia.VPN.Core
{
    public interface ISettings
    {
        string Get(string key, string defaultValue = "");

        void Set(string key, string value);
    }
}

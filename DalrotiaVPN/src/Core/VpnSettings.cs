/*
 * Reads the oe_api setting afresh from the registered ISettings on each access.
 */
namespace Dalrotia.VPN.Core
{
    public static class VpnSettings
    {
        public static string OeApiUrl => DiContainer.Resolve<ISettings>().Get("oe_api");
    }
}

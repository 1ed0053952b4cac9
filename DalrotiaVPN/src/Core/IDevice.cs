namespace Dalrotia.VPN.Core
{
    /// <summary>
    /// The device the app runs on; the host app provides it.
    /// </summary>
    public interface IDevice
    {
        bool IsSandboxed();
    }
}

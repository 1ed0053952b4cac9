namespace Dalrotia.VPN.Shared
{
    /// <summary>
    /// A message passed to and from the OE service.
    /// </summary>
    public class OeMessage
    {
        public OeMessageType Type { get; set; }
    }
}

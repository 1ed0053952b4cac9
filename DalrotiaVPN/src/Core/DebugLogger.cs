using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Dalrotia.VPN.Core
{
    /// <summary>
    /// Writes each log event to the debug output.
    /// </summary>
    public class DebugLogger : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            Debug.WriteLine($"{logEvent.Timestamp} [{logEvent.Level}] {logEvent.RenderMessage()}");
        }
    }
}

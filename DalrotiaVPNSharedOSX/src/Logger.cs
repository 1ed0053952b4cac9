/*
 * Configures the global Serilog logger to write to a DebugLogger sink and to rolling files in the
 * application data folder, at Debug level and above. When that folder does not exist, it returns
 * without replacing Log.Logger.
 */
using Dalrotia.VPN.Core;
using Serilog;
using Serilog.Events;
using System;
using System.IO;

namespace Dalrotia.VPN.Shared.OSX
{
    public static class Logger
    {
        public static void Initialize(string logName)
        {
            // This is null when no IProductSettings resolves. Directory.Exists(null) is false, so
            // the method then ends early unless the sandbox branch supplies a path.
            var appData = DiContainer.Resolve<IProductSettings>()?.ApplicationData;
            
            //Check if running in sandbox
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("APP_SANDBOX_CONTAINER_ID")))
            {
                //We get folder path according to entitlement made in .entitlement file
                appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);                
            }

            if (!Directory.Exists(appData))
                return;

            var debugLogger = new DebugLogger();

            // Each file is capped at 2 MiB (2,097,152 bytes), and four files are retained. logName
            // is the base file name inside appData.
            Log.Logger = new LoggerConfiguration()
                            .WriteTo.Sink(debugLogger)
                            .WriteTo.RollingFile(Path.Combine(appData, logName), LogEventLevel.Debug,
                                "{Timestamp} [{Level}] {Message}{NewLine}{Exception}",
                                fileSizeLimitBytes: 1024 * 1024 * 2, retainedFileCountLimit: 4)
                            .MinimumLevel.Debug()
                            .CreateLogger();
        }
    }
}

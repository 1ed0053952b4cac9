/*
 * Contract for facts about the installed app and its machine: paths, version, language, Mixpanel
 * tokens, and OS type and version. The example registers a ProductSettings instance for it.
 */
using System;

namespace Dalrotia.VPN.Core
{
    public interface IProductSettings
    {
        string ProductLanguage { get; }

        string ProductVersion { get; }

        string MachineName { get; }

        string ApplicationData { get; }

        string ApplicationName { get; }

        string InstallationPath { get; }

        string MixpanelProdToken { get; }

        string MixpanelDevToken { get; }

        string OsType { get; }

        string GetApplicationDataFile(string fileName);

        Version GetOsVersion();

        bool IsGuiRunning();
    }
}

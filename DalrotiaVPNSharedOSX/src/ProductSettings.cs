/*
 * Supplies macOS product values, two of them derived. The backend language code is built from the
 * user's first preferred system language. The product version is read once from the installed
 * application's bundle and then cached. The other members return constants or query the process
 * and the OS.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Dalrotia.VPN.Core;
using Foundation;

namespace Dalrotia.VPN.Shared.OSX
{
    public class ProductSettings : IProductSettings
    {
        private string productVersion;

        public string ProductLanguage
        {
            get
            {
                var nsLanguage = NSLocale.PreferredLanguages[0];

                var backendLanguage = "en-US";

                var device = DiContainer.Resolve<IDevice>();

                // Sandboxed builds offer only German or English. Any language whose first two
                // letters are "de" (for example "de-AT") gives "de-DE"; everything else gives
                // "en-US".
                if (device != null && device.IsSandboxed())
                {
                    if (string.Compare(nsLanguage.Substring(0, 2), "de") == 0)
                    {
                        backendLanguage = "de-DE";
                    }

                    return backendLanguage;
                }

                // Apple uses languages in format which is not compatible with backend.
                // This is our best effort that should cover backend's languages
                string[] backendLanguages =
                {
                    "pt-BR",
                    "zh-CN",
                    "zh-TW",
                    "en-US"
                };
                // Exact matches pass through unchanged, for example "zh-TW" or "en-US".
                if (backendLanguages.Contains(nsLanguage))
                {
                    return nsLanguage;
                }
                // Any other Portuguese variant, for example "pt-PT", becomes pt-BR.
                if (nsLanguage.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
                {
                    return "pt-BR";
                }

                if (nsLanguage.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase))
                {
                    // "zh-Hans-SG" https://developer.apple.com/library/archive/documentation/MacOSX/Conceptual/OSX_Technology_Overview/SystemLocalization/SystemLocalization.html#//apple_ref/doc/uid/TP40001894-CH13-SW43
                    // actually we can map SG to our CN
                    return "zh-CN";
                }

                if (nsLanguage.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase))
                {
                    // "zh-Hant-HK" https://developer.apple.com/library/archive/documentation/MacOSX/Conceptual/OSX_Technology_Overview/SystemLocalization/SystemLocalization.html#//apple_ref/doc/uid/TP40001894-CH13-SW43
                    // actually we can map HK to our TW
                    return "zh-TW";
                }

                // The fallback keeps only the two-letter prefix and lets .NET choose its specific
                // culture. For example, "fr-CA" becomes "fr" and then "fr-FR", and "en-GB" becomes
                // "en-US".
                return CultureInfo.CreateSpecificCulture(nsLanguage.Substring(0, 2)).Name;
            }
        }

        public string ProductVersion
        {
            get
            {
                // The version is computed only while the cache is empty; once a read succeeds,
                // later calls return the cached string.
                if (string.IsNullOrEmpty(productVersion))
                {
                    var bundle = NSBundle.MainBundle;
                    try
                    {
                        // The installed bundle at InstallationPath is preferred. If its
                        // constructor throws, the running process's main bundle is used instead.
                        bundle = new NSBundle(InstallationPath);
                    }
                    catch
                    {
                        // continue with main bundle
                    }
                    var shortVersion = bundle.InfoDictionary[new NSString("CFBundleShortVersionString")].ToString();
                    var bundleVersion = bundle.InfoDictionary[new NSString("CFBundleVersion")].ToString();
                    // For example, a short version of "2.3" and a bundle version of "145" give
                    // "2.3.145".
                    productVersion = $"{shortVersion}.{bundleVersion}";
                }

                return productVersion;
            }
        }

        public string MachineName => Environment.MachineName;

        public string ApplicationData => "/Library/Application Support/Lanrivex/VPN";

        public string ApplicationName => "InvinciBull";

        public string InstallationPath => "/Applications/InvinciBull.app";

        public string MixpanelProdToken => "<MIXPANEL_PROD_TOKEN>";

        public string MixpanelDevToken => "<MIXPANEL_DEV_TOKEN>";

        public string GetApplicationDataFile(string fileName)
        {
            return Path.Combine(ApplicationData, fileName);
        }

        public string OsType
        {
            get
            {
                return "OSX";
            }
        }

        public Version GetOsVersion()
        {
            var osVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            // The native components are cast to int, so OS 10.15.7 becomes Version(10, 15, 7).
            return new Version((int)osVersion.Major, (int)osVersion.Minor, (int)osVersion.PatchVersion);
        }

        public bool IsGuiRunning()
        {
            // Returns true when any process named ApplicationName is running, including this
            // process if it carries that name.
            var applications = Process.GetProcessesByName(ApplicationName);
            return applications.Length != 0;
        }
    }
}

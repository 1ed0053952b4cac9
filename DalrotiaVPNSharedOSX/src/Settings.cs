/*
 * Stores string settings in the standard user defaults. It first registers the values from
 * AppDefaults.plist in the main bundle as fallbacks.
 */
using Dalrotia.VPN.Core;
using Foundation;
using Serilog;

namespace Dalrotia.VPN.Shared.OSX
{
    public class Settings : ISettings
    {
        readonly NSUserDefaults osxSettings = NSUserDefaults.StandardUserDefaults;

        public Settings()
        {
            var consolidatedDefaultsFile = NSBundle.MainBundle.PathForResource("AppDefaults", "plist");

            var dictionary = NSDictionary.FromFile(consolidatedDefaultsFile);
            // Registered defaults are not persisted. They answer reads only for keys with no
            // stored value, so they must be registered again on every launch.
            NSUserDefaults.StandardUserDefaults.RegisterDefaults(dictionary);
        }

        public string Get(string key, string defaultValue = "")
        {
            var value = osxSettings.StringForKey(key);
            // defaultValue is returned only when the key has neither a stored nor a registered
            // string value.
            return value ?? defaultValue;
        }

        public void Set(string key, string value)
        {
            osxSettings.SetString(value, key);
        }
    }
}

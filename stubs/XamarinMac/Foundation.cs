// Stand-in for macOS's Foundation framework as Xamarin.Mac binds it: only the members that
// DalrotiaVPNSharedOSX calls, plus what a test needs to act as the host, so that the project runs
// on Linux under .NET. The main bundle is the program's folder; defaults live in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    public class NSObject
    {
        public NSObject PerformSelector(Selector selector)
        {
            var method = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == selector.Name);
            return method.Invoke(this, null) as NSObject;
        }
    }

    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class NSNotification : NSObject
    {
    }

    public class NSNotificationCenter : NSObject
    {
        private readonly List<(string name, Action<NSNotification> notify)> observers = new List<(string, Action<NSNotification>)>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public void AddObserver(NSString name, Action<NSNotification> notify)
        {
            lock (observers)
            {
                observers.Add((name.ToString(), notify));
            }
        }

        public void PostNotificationName(string name)
        {
            List<Action<NSNotification>> receivers;
            lock (observers)
            {
                receivers = observers.Where(o => o.name == name).Select(o => o.notify).ToList();
            }
            var notification = new NSNotification();
            receivers.ForEach(notify => notify(notification));
        }
    }

    public class NSLocale : NSObject
    {
        public NSLocale(string identifier)
        {
            LocaleIdentifier = identifier;
        }

        public string LocaleIdentifier { get; }

        public static string[] PreferredLanguages
        {
            get
            {
                var name = CultureInfo.CurrentUICulture.Name;
                // Gives a single language: the current UI culture's name, or en-US under the
                // invariant culture. On macOS the list holds every language the user prefers, in
                // order.
                return new[] { name == "" ? "en-US" : name };
            }
        }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public enum NSDataBase64EncodingOptions
    {
        None
    }

    public class NSData : NSObject
    {
        private readonly byte[] bytes;

        private NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static NSData FromUrl(NSUrl url)
        {
            return File.Exists(url.Path) ? new NSData(File.ReadAllBytes(url.Path)) : null;
        }

        public string GetBase64EncodedString(NSDataBase64EncodingOptions options) => Convert.ToBase64String(bytes);
    }

    public class NSError : NSObject
    {
        public NSError(string description)
        {
            LocalizedDescription = description;
        }

        public string LocalizedDescription { get; }

        public string Description => LocalizedDescription;
    }

    public class NSSet : NSObject
    {
        private readonly NSObject[] items;

        private NSSet(NSObject[] items)
        {
            this.items = items;
        }

        public static NSSet MakeNSObjectSet<T>(T[] values) where T : NSObject => new NSSet(values);

        public T[] ToArray<T>() where T : NSObject => items.Cast<T>().ToArray();
    }

    public class NSDictionary : NSObject
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Reads the string entries of a property list file; null where there is no such file.
        /// </summary>
        public static NSDictionary FromFile(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var dictionary = new NSDictionary();
            // Reads only XML property lists and keeps only key/string pairs directly under the
            // root dict, skipping other value types. macOS also reads binary lists and keeps every
            // value type.
            var entries = XDocument.Load(path).Root.Element("dict").Elements().ToList();
            for (var i = 0; i + 1 < entries.Count; i++)
            {
                if (entries[i].Name == "key" && entries[i + 1].Name == "string")
                {
                    dictionary.Values[entries[i].Value] = entries[i + 1].Value;
                }
            }
            return dictionary;
        }

        public NSObject this[NSObject key] => Values.TryGetValue(key.ToString(), out var value) ? new NSString(value) : null;
    }

    public class NSBundle : NSObject
    {
        private readonly string path;

        public NSBundle(string path)
        {
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException(path);
            }
            this.path = path;
        }

        public static NSBundle MainBundle { get; } = new NSBundle(AppContext.BaseDirectory);

        public NSDictionary InfoDictionary => NSDictionary.FromFile(Path.Combine(path, "Info.plist"));

        public NSUrl AppStoreReceiptUrl => new NSUrl(Path.Combine(path, "_MASReceipt", "receipt"));

        public string PathForResource(string name, string type)
        {
            var file = Path.Combine(path, name + "." + type);
            return File.Exists(file) ? file : null;
        }
    }

    public class NSUserDefaults : NSObject
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> defaults = new Dictionary<string, string>();

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        public void RegisterDefaults(NSDictionary registrationDictionary)
        {
            lock (values)
            {
                foreach (var entry in registrationDictionary.Values)
                {
                    defaults[entry.Key] = entry.Value;
                }
            }
        }

        public string StringForKey(string defaultName)
        {
            lock (values)
            {
                return values.TryGetValue(defaultName, out var value) || defaults.TryGetValue(defaultName, out value) ? value : null;
            }
        }

        public void SetString(string value, string defaultName)
        {
            lock (values)
            {
                // A null value is stored and read back as null, which hides any registered
                // default. On macOS, setting nil removes the key, so the registered default shows
                // again.
                values[defaultName] = value;
            }
        }
    }

    public struct NSOperatingSystemVersion
    {
        public long Major;
        public long Minor;
        public long PatchVersion;
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public NSOperatingSystemVersion OperatingSystemVersion
        {
            get
            {
                // Uses Environment.OSVersion, which under Linux is the kernel's version, whereas
                // macOS reports its own release.
                var version = Environment.OSVersion.Version;
                return new NSOperatingSystemVersion { Major = version.Major, Minor = version.Minor, PatchVersion = Math.Max(version.Build, 0) };
            }
        }
    }

    public class NSUserNotification : NSObject
    {
        public static string NSUserNotificationDefaultSoundName => "DefaultSoundName";

        public string Title { get; set; }

        public string Identifier { get; set; }

        public string InformativeText { get; set; }

        public string SoundName { get; set; }
    }

    public class NSUserNotificationCenterDelegate : NSObject
    {
        public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
        }

        public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
        {
            return false;
        }
    }

    public class NSUserNotificationCenter : NSObject
    {
        private readonly List<NSUserNotification> delivered = new List<NSUserNotification>();

        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();

        public NSUserNotificationCenterDelegate Delegate { get; set; }

        public NSUserNotification[] DeliveredNotifications
        {
            get
            {
                lock (delivered)
                {
                    return delivered.ToArray();
                }
            }
        }

        /// <summary>
        /// Only records the notification: nothing is shown and the delegate is never called. macOS
        /// displays it and consults the delegate, for example through ShouldPresentNotification.
        /// </summary>
        public void DeliverNotification(NSUserNotification notification)
        {
            lock (delivered)
            {
                delivered.Add(notification);
            }
        }

        public void RemoveDeliveredNotification(NSUserNotification notification)
        {
            lock (delivered)
            {
                delivered.Remove(notification);
            }
        }
    }
}

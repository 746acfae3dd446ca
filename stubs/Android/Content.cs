// Stand-in for Android.Content (Context, Intent, BroadcastReceiver, shared preferences),
// Android.Content.Res (Resources, assets) and Android.Content.PM (package info, manifest enums).
// Starting activities and services goes through AndroidHost, which runs their lifecycle on the
// phone's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Ixdavo.Stubs;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    /// <summary>An app's view of the phone: starting activities and services, system services,
    /// preferences, resources and assets. Every context of the app shares the one AndroidHost.</summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        public virtual Context ApplicationContext => AndroidHost.Application;

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual PackageManager PackageManager => AndroidHost.PackageManager;

        public virtual Resources Resources => AndroidHost.Resources;

        public virtual AssetManager Assets => AndroidHost.Assets;

        /// <summary>One NotificationManager and one PowerManager for the whole phone.</summary>
        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return AndroidHost.NotificationManager;
                case PowerService: return AndroidHost.PowerManager;
                // Only the notification and power services exist here, so any other name gives
                // null, including services Android itself would return.
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent);

        public virtual ComponentName StartService(Intent service) => AndroidHost.StartService(service);

        /// <summary>
        /// This is the same as StartService in this stub. Android requires the started service to
        /// call StartForeground within a few seconds, or the app is stopped with an error.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => AndroidHost.StartService(service);

        public virtual bool StopService(Intent service) => AndroidHost.StopService(service);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
            => SharedPreferences.Open(name);
    }

    public class ContextWrapper : Context
    {
    }

    /// <summary>Names the class an intent or a started service belongs to.</summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type) { Type = type; }

        public Type Type { get; }

        public string ClassName => Type.FullName;
    }

    /// <summary>An intent: action, data, flags, the class it targets and its string extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";

        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type) { Component = new ComponentName(type); }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Flags = other.Flags;
            Component = other.Component;
            foreach (var kv in other._extras) _extras[kv.Key] = kv.Value;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v : null;

        public override string ToString()
            => "Intent { " + string.Join(" ", new[]
            {
                Action == null ? null : "act=" + Action,
                Data == null ? null : "dat=" + Data,
                Component == null ? null : "cmp=" + Component.ClassName,
                Flags == 0 ? null : "flg=" + Flags,
                _extras.Count == 0 ? null : "extras={" + string.Join(", ", _extras.Select(kv => kv.Key + "=" + kv.Value)) + "}",
            }.Where(s => s != null)) + " }";
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public bool DirectBootAware { get; set; }
    }

    /// <summary>Receives broadcasts. The phone finds receivers by their [BroadcastReceiver] and
    /// [IntentFilter] attributes and makes a new one for each broadcast, as Android does.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
        bool Commit();
    }

    /// <summary>Preferences kept as JSON in DATA/shared_prefs/NAME.json.</summary>
    internal class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();
        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        private SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                : new Dictionary<string, JsonElement>();
        }

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(PhoneDevice.DataDir, "shared_prefs", name + ".json");
            lock (Open_)
            {
                if (!Open_.TryGetValue(path, out var prefs))
                    Open_[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        /// <summary>
        /// A value stored under the key with another type gives defValue here, where Android throws
        /// ClassCastException. GetString below does the same.
        /// </summary>
        public bool GetBoolean(string key, bool defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : defValue;
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _prefs;
            private readonly Dictionary<string, JsonElement> _changes = new Dictionary<string, JsonElement>();

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                _changes[key] = JsonSerializer.SerializeToElement(value);
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes[key] = JsonSerializer.SerializeToElement(value);
                return this;
            }

            /// <summary>
            /// Apply writes the file at once on the calling thread, as Commit does. Android's apply
            /// updates memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_prefs._values)
                {
                    foreach (var kv in _changes) _prefs._values[kv.Key] = kv.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(_prefs._path));
                    File.WriteAllText(_prefs._path, JsonSerializer.Serialize(_prefs._values));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: the phone's display metrics and identifiers looked up by
    /// name in the app's generated Resource class (or the few framework ids the code asks for).</summary>
    public partial class Resources : Java.Lang.Object
    {
        /// <summary>Framework ids by "android:type/name"; the views that carry them use the same
        /// numbers.</summary>
        internal static readonly Dictionary<string, int> FrameworkIds = new Dictionary<string, int>
        {
            { "android:id/search_mag_icon", 0x01020272 },
        };

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>name is "package:type/name" or "type/name" or a bare name with defType;
        /// 0 when unknown.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (name == null) return 0;
            string package = defPackage, type = defType, entry = name;
            var colon = entry.IndexOf(':');
            if (colon >= 0)
            {
                package = entry.Substring(0, colon);
                entry = entry.Substring(colon + 1);
            }
            var slash = entry.IndexOf('/');
            if (slash >= 0)
            {
                type = entry.Substring(0, slash);
                entry = entry.Substring(slash + 1);
            }
            // Only the framework ids listed in FrameworkIds resolve, and any other android: name
            // gives 0. Android knows every framework resource.
            if (package == "android")
                return FrameworkIds.TryGetValue("android:" + type + "/" + entry, out var id) ? id : 0;
            return AndroidHost.ResourceId(type, entry) ?? 0;
        }
    }

    /// <summary>The app's Assets folder (the Droid output's Assets directory).</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager(string directory) { Directory = directory; }

        internal string Directory { get; }

        /// <summary>Throws FileNotFoundException for a missing asset, as Android does.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(Directory, fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new FileInfo(path).Length);
        }

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Directory, fileName));
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long start, long length)
        {
            FileDescriptor = fd;
            StartOffset = start;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }

        /// <summary>The descriptor here names the asset's file and holds no open handle, so there is nothing to close.</summary>
        public void Close() { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }

    public enum Permission
    {
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Knows the one installed package: this app, as its AndroidManifest.xml says.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidHost.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

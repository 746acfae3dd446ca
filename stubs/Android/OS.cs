// Stand-in for Android.OS: Bundle, Build (a modern phone), IBinder, PowerManager.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>Saved state handed to OnCreate; the phone never saves any, so it is always null
    /// or empty.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
    }

    /// <summary>What the phone says it is: Android 13 (API 33).</summary>
    public static class Build
    {
        public static string Serial { get; set; } = "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject { }

    /// <summary>Battery optimisation applies to every app unless the phone lists its package in
    /// <see cref="IgnoringBatteryOptimizations"/>.</summary>
    public class PowerManager : Java.Lang.Object
    {
        public static readonly HashSet<string> IgnoringBatteryOptimizations = new HashSet<string>();

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            lock (IgnoringBatteryOptimizations) return IgnoringBatteryOptimizations.Contains(packageName);
        }
    }
}

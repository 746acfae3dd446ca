// Stand-in for the few Xamarin.Essentials members the app calls (VersionTracking.CurrentVersion,
// PhoneDialer.Open, Platform.Init, FeatureNotSupportedException). The dialler only writes to the phone's
// log what it would dial.
using System;
using Ixdavo.Stubs;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class VersionTracking
    {
        /// <summary>The installed app's version.</summary>
        public static string CurrentVersion { get; set; } = "1.0";
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            PhoneDevice.Report("dialled " + number);
        }
    }

    public static class Platform
    {
        /// <summary>The Android head hands over its activity and saved state; nothing is needed here.</summary>
        public static void Init(object activity, object bundle)
        {
        }
    }
}

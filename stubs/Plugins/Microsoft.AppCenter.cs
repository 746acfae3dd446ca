// Stand-in for Microsoft.AppCenter (AppCenter.Start, Crashes.TrackError and the Analytics service type):
// nothing is sent anywhere; a tracked error is written to the phone's log.
using System;
using System.Collections.Generic;
using Ixdavo.Stubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Started { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Started = true;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            PhoneDevice.Report("error: " + (exception == null ? "(null)" : exception.GetType().Name + ": " + exception.Message));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>Named only as a service type for AppCenter.Start.</summary>
    public class Analytics
    {
    }
}

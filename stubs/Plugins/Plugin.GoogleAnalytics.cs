// Stand-in for Plugin.GoogleAnalytics: keeps the tracker's settings and writes each view sent to
// the phone's log; nothing is sent anywhere.
using Ixdavo.Stubs;

namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        public TrackerConfig Config { get; } = new TrackerConfig();

        public Tracker Tracker { get; } = new Tracker();

        public void InitTracker()
        {
        }
    }

    public class TrackerConfig
    {
        public string TrackingId { get; set; }
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
    }

    public class Tracker
    {
        public void SendView(string screenName)
        {
            PhoneDevice.Report("analytics: view " + screenName);
        }
    }
}

// Stand-in for Plugin.GoogleAnalytics: configuration and tracker start-up (Android side) and the
// tracker's SendView. Nothing is sent anywhere; views sent are written to the host's log.
namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        public TrackerConfig Config { get; } = new TrackerConfig();

        public Tracker Tracker { get; } = new Tracker();

        public void InitTracker() => Tracker.Started = true;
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
        internal bool Started { get; set; }

        public void SendView(string screenName) => Android.App.AndroidHost.Write("analytics view " + screenName);
    }
}

// Stand-in for Plugin.GoogleAnalytics: configuration and tracker start-up (called by the Android
// head) and the tracker's SendView (called by the shared pages). Nothing is sent anywhere; the views
// sent are kept in Tracker.Views.
using System.Collections.Generic;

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
        public bool Started { get; internal set; }

        /// <summary>Screen names sent, oldest first.</summary>
        public List<string> Views { get; } = new List<string>();

        public void SendView(string screenName)
        {
            lock (Views) Views.Add(screenName);
        }
    }
}

// Stand-in for Android.Util (DisplayMetrics, Log), Android.Net.Uri, Android.Provider.Settings,
// Android.Media (MediaPlayer for the splash clip, audio attributes, ringtones) and Android.Webkit.
using System;
using System.IO;
using Android.Views;
using Ixdavo.Stubs;

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public int DensityDpi { get; set; }
    }

    /// <summary>Logcat: lines go to the host's log.</summary>
    public static class Log
    {
        /// <summary>
        /// Android's Log.d returns the number of bytes written, but this stub always returns 0.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            Android.App.AndroidHost.Write("D/" + tag + ": " + msg);
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
    }
}

namespace Android.Webkit
{
    /// <summary>The Android web view (named by the Droid code's usings only).</summary>
    public class WebView : View
    {
        public WebView(Android.Content.Context context) : base(context) { }
    }
}

namespace Android.Media
{
    public enum MediaInfo
    {
        VideoRenderingStart = 3,
    }

    public enum AudioContentType
    {
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Notification = 5,
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes _a = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType) { _a.ContentType = contentType; return this; }
            public Builder SetUsage(AudioUsageKind usage) { _a.Usage = usage; return this; }
            public AudioAttributes Build() => _a;
        }
    }

    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
            => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type.ToString().ToLowerInvariant()));
    }

    /// <summary>Plays a clip: Prepare checks the file, OnPrepared follows on the main thread, and
    /// once started with a display the first frame is reported through OnInfo(VideoRenderingStart).
    /// What is played goes to the phone's report ("video NAME").</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private IOnPreparedListener _prepared;
        private IOnInfoListener _info;
        private string _path;
        private ISurfaceHolder _display;
        private bool _started;
        private bool _rendering;

        public void SetOnPreparedListener(IOnPreparedListener listener) => _prepared = listener;

        public void SetOnInfoListener(IOnInfoListener listener) => _info = listener;

        /// <summary>
        /// The offset and length are ignored and only the descriptor's path is kept, so the whole
        /// file counts as the clip, whereas Android's SetDataSource plays just that byte range of
        /// the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => _path = fd.Path;

        public void Prepare()
        {
            if (_path == null || !File.Exists(_path))
                throw new Java.IO.IOException("Prepare failed: no data source");
            MainThread.Current.Post(() => _prepared?.OnPrepared(this));
        }

        public void Start()
        {
            _started = true;
            PhoneDevice.Report("video " + Path.GetFileName(_path));
            MainThread.Current.Post(RenderFirstFrame);
        }

        public void SetDisplay(ISurfaceHolder holder)
        {
            _display = holder;
            MainThread.Current.Post(RenderFirstFrame);
        }

        /// <summary>Stops playing and lets go of the listeners and the display.</summary>
        public void Release()
        {
            _started = false;
            _prepared = null;
            _info = null;
            _display = null;
        }

        private void RenderFirstFrame()
        {
            if (_rendering || !_started || _display == null) return;
            _rendering = true;
            _info?.OnInfo(this, MediaInfo.VideoRenderingStart, 0);
        }

        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnInfoListener
        {
            bool OnInfo(MediaPlayer mp, MediaInfo what, int extra);
        }
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

// Stand-in for Android.App: Application, Activity, Service, the manifest attributes, notifications
// (Notification, NotificationManager, NotificationChannel, PendingIntent). Lifecycle calls are made
// by AndroidHost (AndroidHost.cs) on the phone's main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    // ---- manifest attributes: read by AndroidHost to find the app's components ----

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions ?? new string[0]; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    /// <summary>
    /// Result has no members in this stub, unlike the Android.App.Result of .NET for Android, which
    /// defines Canceled, Ok and FirstUser.
    /// </summary>
    public enum Result
    {
    }

    // ---- application ----

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { }

        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The running application (set by AndroidHost before OnCreate).</summary>
        public static Context Context { get; internal set; }

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks) _callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks) _callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (_callbacks) callbacks = _callbacks.ToArray();
            foreach (var c in callbacks) call(c);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    // ---- activity ----

    /// <summary>An activity. AndroidHost creates it, sets Intent and calls OnCreate, OnStart and
    /// OnResume; a new intent for a running single-top activity goes to OnNewIntent. The base
    /// lifecycle methods report to the application's lifecycle callbacks, as Android does.</summary>
    public class Activity : ContextWrapper
    {
        private Window _window;

        public Intent Intent { get; set; }

        public Window Window => _window ?? (_window = new Window(this));

        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
            => AndroidHost.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => AndroidHost.Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnRestart() { }

        protected virtual void OnResume() => AndroidHost.Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => AndroidHost.Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => AndroidHost.Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => AndroidHost.Application?.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>Back with nothing to go back to: the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => AndroidHost.FinishActivity(this);

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(this, layoutResID));

        public void SetContentView(View view) => Window.SetContentView(view);

        public View FindViewById(int id) => Window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => Window.FindViewById(id) as T;

        /// <summary>Runs at once on the main thread, else is queued to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Ixdavo.Stubs.MainThread.Current.IsMainThread) action();
            else Ixdavo.Stubs.MainThread.Current.Post(action);
        }

        // The host calls the protected lifecycle through these.
        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    // ---- service ----

    public enum StartCommandResult
    {
        /// <summary>
        /// Only Sticky exists in this stub; Android also has NotSticky, RedeliverIntent and
        /// StickyCompatibility.
        /// </summary>
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    /// <summary>A started service: created once, OnStartCommand for each start, OnDestroy when
    /// stopped.</summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        /// <summary>Posts the notification, which stays until StopForeground.</summary>
        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            AndroidHost.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundId.HasValue)
                AndroidHost.NotificationManager.Cancel(ForegroundId.Value);
            ForegroundId = null;
        }

        /// <summary>Stops the service as StopService does: the host drops it and calls OnDestroy.</summary>
        public void StopSelf() => AndroidHost.StopService(new Intent(this, GetType()));

        /// <summary>The id of the notification posted by StartForeground, while in the foreground.</summary>
        public int? ForegroundId { get; private set; }
    }

    // ---- notifications ----

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public bool Vibration { get; private set; }
        public long[] VibrationPattern { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public Android.Media.AudioAttributes AudioAttributes { get; private set; }

        public void EnableVibration(bool vibration) => Vibration = vibration;

        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
        }

        public override string ToString() => Id + " (" + Name + ")";
    }

    /// <summary>A notification as built: what the phone shows and the intent it opens.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string BigText { get; private set; }
        public int SmallIcon { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool Ongoing { get; private set; }
        public bool AutoCancel { get; private set; }

        public override string ToString() => (Title ?? "") + ": " + (BigText ?? Text ?? "");

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            private string _bigText;

            public BigTextStyle BigText(string text)
            {
                _bigText = text;
                return this;
            }

            internal override void Apply(Notification notification) => notification.BigText = _bigText;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _n = new Notification();
            private Style _style;

            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetStyle(Style style) { _style = style; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }

            public Notification Build()
            {
                _style?.Apply(_n);
                var built = (Notification)_n.MemberwiseClone();
                return built;
            }
        }
    }

    /// <summary>One posted notification on the phone's shade.</summary>
    public class PostedNotification
    {
        /// <summary>Counts up across the phone's life: the order notifications were posted in.</summary>
        public int Sequence { get; internal set; }
        /// <summary>The number the phone shows it under: kept when it is replaced in place.</summary>
        public int Number { get; internal set; }
        public int Id { get; internal set; }
        public Notification Notification { get; internal set; }
        public DateTime Posted { get; internal set; }

        public override string ToString() => Notification.ToString();
    }

    /// <summary>The phone's notification shade: posted notifications (Notify with the id of one
    /// already shown replaces it in place); the channels created are reported as "channel ID (NAME)".</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly List<PostedNotification> _posted = new List<PostedNotification>();
        private int _sequence;
        private int _taken;
        private int _numbers;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Ixdavo.Stubs.PhoneDevice.Report("channel " + channel.Id + " (" + channel.Name + ")");
        }

        /// <summary>
        /// The channel id is never checked against the channels created, so a notification on an
        /// unknown channel is still posted here; Android 8.0 and later does not show such a
        /// notification.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_posted)
            {
                var index = _posted.FindIndex(p => p.Id == id);
                var number = index >= 0 ? _posted[index].Number : ++_numbers;
                var posted = new PostedNotification { Sequence = ++_sequence, Number = number, Id = id, Notification = notification, Posted = DateTime.Now };
                if (index >= 0) _posted[index] = posted;
                else _posted.Add(posted);
            }
        }

        public void Cancel(int id)
        {
            lock (_posted) _posted.RemoveAll(p => p.Id == id);
        }

        internal IReadOnlyList<PostedNotification> Posted
        {
            get { lock (_posted) return _posted.ToArray(); }
        }

        internal List<PostedNotification> TakeNew()
        {
            lock (_posted)
            {
                var fresh = _posted.Where(p => p.Sequence > _taken).OrderBy(p => p.Sequence).ToList();
                _taken = _sequence;
                return fresh;
            }
        }

        internal void Remove(PostedNotification posted)
        {
            lock (_posted) _posted.Remove(posted);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    /// <summary>An intent kept to be sent later (from a notification).</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Each call makes a new PendingIntent around a copy of the intent and only stores the
        /// flags. Android instead returns the existing PendingIntent when the request code and
        /// intent match one already made. With UpdateCurrent, Android also replaces that intent's
        /// extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, requestCode, new Intent(intent), flags);

        /// <summary>Starts the activity, from outside the app's task as a notification does.</summary>
        public void Send()
            => AndroidHost.StartActivity(Context, new Intent(Intent).AddFlags(ActivityFlags.NewTask));
    }
}

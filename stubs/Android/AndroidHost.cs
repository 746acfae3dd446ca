// The phone's side of Android: starts the app and runs its components. Not part of the Android API;
// the phone (stubs/Phone) and in-process tests drive the app through it.
//
// How to drive it (every entry point only queues its work on Ixdavo.Stubs.MainThread.Current, the
// phone's one main thread; pump it with MainThread.Current.RunUntilIdle() after each call):
//   AndroidHost.Launch(typeof(SomeDroidType).Assembly, dataDir)
//       sets PhoneDevice.DataDir and HOME to dataDir (Environment Personal: dataDir/Documents), reads the
//       AndroidManifest.xml and Assets beside the assembly, creates the [Application] class
//       (its (IntPtr, JniHandleOwnership) constructor or a parameterless one), calls OnCreate, then
//       starts the [Activity(MainLauncher = true)] class with an ACTION_MAIN intent.
//       The splash waits ~0.8 s before starting MainActivity: pump until
//       Xamarin.Forms.Platform.Android.FormsAppCompatActivity.LoadedApplication is not null.
//   AndroidHost.Deliver(Intent)           an intent for an activity: with a Component it is started
//                                         (SingleTop: a running one of that class gets OnNewIntent);
//                                         without one it goes to the top activity's OnNewIntent.
//   AndroidHost.OpenLink(string url)      app link: an ACTION_VIEW intent with the url to the top
//                                         activity (Forms sends it to Application.OnAppLinkRequestReceived).
//   AndroidHost.Broadcast(string action)  to the [BroadcastReceiver]s whose [IntentFilter] has it,
//                                         e.g. Intent.ActionBootCompleted ("boot") or
//                                         Intent.ActionMyPackageReplaced.
//   AndroidHost.Notifications             the shade: posted notifications (Title, Text, BigText, ChannelId,
//                                         ContentIntent), oldest first; TakeNewNotifications() gives those
//                                         posted since the last call.
//   AndroidHost.OpenNotification(int i)   taps Notifications[i]: sends its PendingIntent (removed if AutoCancel).
//   AndroidHost.Resume()                  the app goes to the background and comes back
//                                         (OnPause/OnStop, then OnRestart/OnStart/OnResume: Forms SendSleep, SendResume).
//   AndroidHost.Back()                    the back key: the top activity's OnBackPressed.
//   AndroidHost.RefreshToken()            Firebase hands out a new push token (OnTokenRefresh of the
//                                         service filtering com.google.firebase.INSTANCE_ID_EVENT).
//   AndroidHost.Activities / TopActivity  what is running; Application: the app object.
//   AndroidHost.Logged                    raised with each lifecycle line ("create SplashScreen",
//                                         "start service ...").
// Intents that leave the app (settings screens, browser) are reported with PhoneDevice.Report("open ...");
// the splash clip played is reported as "video NAME". Launch once per process: the platform state
// (running components, Forms.Init, the shade) is static, as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Ixdavo.Stubs;

namespace Android.App
{
    public static class AndroidHost
    {
        private static readonly List<Activity> RunningActivities = new List<Activity>();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private static int _startId;

        public static Assembly AppAssembly { get; private set; }

        /// <summary>Folder of the app's files: AndroidManifest.xml, Assets/, Resources/.</summary>
        public static string AppDirectory { get; private set; } = AppContext.BaseDirectory;

        public static string PackageName { get; private set; } = "com.example.app";
        public static string VersionName { get; private set; } = "1.0";

        public static Application Application { get; private set; }

        internal static readonly PackageManager PackageManager = new PackageManager();
        internal static readonly Resources Resources = CreateResources();
        internal static AssetManager Assets { get; private set; } = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
        internal static readonly NotificationManager NotificationManager = new NotificationManager();
        internal static readonly PowerManager PowerManager = new PowerManager();

        public static event Action<string> Logged;

        public static IReadOnlyList<Activity> Activities
        {
            get { lock (RunningActivities) return RunningActivities.ToArray(); }
        }

        public static Activity TopActivity
        {
            get { lock (RunningActivities) return RunningActivities.LastOrDefault(); }
        }

        public static IReadOnlyList<PostedNotification> Notifications => NotificationManager.Posted;

        public static List<PostedNotification> TakeNewNotifications() => NotificationManager.TakeNew();

        private static Resources CreateResources()
        {
            var resources = new Resources();
            resources.DisplayMetrics.WidthPixels = 1080;
            resources.DisplayMetrics.HeightPixels = 1920;
            resources.DisplayMetrics.Density = 2.625f;
            resources.DisplayMetrics.DensityDpi = 420;
            return resources;
        }

        internal static void Write(string line)
        {
            Logged?.Invoke(line);
        }

        // ---------------------------------------------------------------- entry points

        public static void Launch(Assembly appAssembly, string dataDir)
        {
            AppAssembly = appAssembly;
            AppDirectory = Path.GetDirectoryName(appAssembly.Location);
            if (string.IsNullOrEmpty(AppDirectory)) AppDirectory = AppContext.BaseDirectory;
            Directory.CreateDirectory(dataDir);
            PhoneDevice.DataDir = dataDir;
            // The app's own folder is Environment.SpecialFolder.Personal, as on Android: on Linux
            // that is $HOME/Documents, and "" (the working folder) while it does not exist.
            Environment.SetEnvironmentVariable("HOME", dataDir);
            Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
            ReadManifest(Path.Combine(AppDirectory, "AndroidManifest.xml"));
            Assets = new AssetManager(Path.Combine(AppDirectory, "Assets"));

            MainThread.Current.Post(() =>
            {
                var appType = appAssembly.GetTypes().FirstOrDefault(t =>
                    typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                    ?? typeof(Application);
                var withHandle = appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
                Application = withHandle != null
                    ? (Application)withHandle.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                    : (Application)Activator.CreateInstance(appType);
                Application.Context = Application;
                Write("create " + appType.Name);
                Application.OnCreate();

                var launcher = appAssembly.GetTypes().FirstOrDefault(t =>
                    typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher == null)
                    throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + appAssembly.GetName().Name);
                var intent = new Intent(Intent.ActionMain) { Component = new ComponentName(launcher) };
                StartActivityNow(intent);
            });
        }

        public static void Deliver(Intent intent)
        {
            if (intent.Component != null)
            {
                StartActivity(Application, new Intent(intent).AddFlags(ActivityFlags.SingleTop));
                return;
            }
            MainThread.Current.Post(() =>
            {
                var top = TopActivity;
                if (top == null) throw new InvalidOperationException("No activity is running.");
                Write("new intent " + top.GetType().Name + " " + intent);
                top.PerformNewIntent(intent);
            });
        }

        public static void OpenLink(string url) => Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));

        public static void Broadcast(string action)
        {
            MainThread.Current.Post(() =>
            {
                var intent = new Intent(action);
                foreach (var type in AppTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var declared = type.GetCustomAttribute<BroadcastReceiverAttribute>();
                    if (declared == null || !declared.Enabled) continue;
                    if (!type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))) continue;
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    Write("broadcast " + action + " to " + type.Name);
                    receiver.OnReceive(Application, intent);
                }
            });
        }

        public static void OpenNotification(int index)
        {
            MainThread.Current.Post(() =>
            {
                var posted = Notifications[index];
                Write("open notification " + posted);
                if (posted.Notification.AutoCancel) NotificationManager.Remove(posted);
                posted.Notification.ContentIntent?.Send();
            });
        }

        public static void Resume()
        {
            MainThread.Current.Post(() =>
            {
                var top = TopActivity;
                if (top == null) return;
                Write("background " + top.GetType().Name);
                top.PerformPause();
                top.PerformStop();
                MainThread.Current.Post(() =>
                {
                    Write("foreground " + top.GetType().Name);
                    top.PerformRestart();
                    top.PerformStart();
                    top.PerformResume();
                });
            });
        }

        public static void Back()
        {
            MainThread.Current.Post(() => TopActivity?.OnBackPressed());
        }

        public static void RefreshToken()
        {
            MainThread.Current.Post(() =>
            {
                Firebase.Iid.FirebaseInstanceId.Instance.NewToken();
                SendTokenRefresh();
            });
        }

        /// <summary>Calls OnTokenRefresh of the services that filter the instance-id event.</summary>
        internal static void SendTokenRefresh()
        {
            foreach (var type in AppTypes().Where(t => typeof(Firebase.Iid.FirebaseInstanceIdService).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.INSTANCE_ID_EVENT"))))
            {
                var service = GetOrCreateService(type);
                Write("token refresh " + type.Name);
                ((Firebase.Iid.FirebaseInstanceIdService)service).OnTokenRefresh();
            }
        }

        // ---------------------------------------------------------------- activities

        internal static void StartActivity(Context from, Intent intent)
        {
            if (intent.Component == null)
            {
                // Nothing in the app handles it: another app (settings, browser) opens it.
                Write("open " + intent);
                PhoneDevice.Report("open " + (intent.Data?.ToString() ?? intent.Action));
                return;
            }
            MainThread.Current.Post(() => StartActivityNow(intent));
        }

        private static void StartActivityNow(Intent intent)
        {
            var type = intent.Component.Type;
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            Activity existing;
            lock (RunningActivities) existing = RunningActivities.LastOrDefault(a => a.GetType() == type);

            var clearTop = intent.Flags.HasFlag(ActivityFlags.ClearTop);
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == LaunchMode.SingleTop;
            if (existing != null && (clearTop || (singleTop && existing == TopActivity)))
            {
                if (clearTop)
                {
                    foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                        FinishNow(above);
                }
                Write("new intent " + type.Name + " " + intent);
                existing.PerformNewIntent(intent);
                return;
            }

            var previous = TopActivity;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            previous?.PerformPause();
            lock (RunningActivities) RunningActivities.Add(activity);
            Write("create " + type.Name + " " + intent);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null)
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Destroy(previous);
            }
        }

        internal static void FinishActivity(Activity activity)
        {
            activity.IsFinishing = true;
            MainThread.Current.Post(() => FinishNow(activity));
        }

        private static void FinishNow(Activity activity)
        {
            bool wasTop;
            lock (RunningActivities)
            {
                if (!RunningActivities.Contains(activity)) return;
                wasTop = RunningActivities.LastOrDefault() == activity;
            }
            activity.IsFinishing = true;
            if (wasTop) activity.PerformPause();
            lock (RunningActivities) RunningActivities.Remove(activity);
            var next = TopActivity;
            if (wasTop && next != null)
            {
                next.PerformRestart();
                next.PerformStart();
                next.PerformResume();
            }
            if (wasTop) activity.PerformStop();
            Destroy(activity);
        }

        private static void Destroy(Activity activity)
        {
            lock (RunningActivities) RunningActivities.Remove(activity);
            Write("destroy " + activity.GetType().Name);
            activity.PerformDestroy();
        }

        // ---------------------------------------------------------------- services

        internal static ComponentName StartService(Intent intent)
        {
            if (intent.Component == null) return null;
            MainThread.Current.Post(() =>
            {
                var service = GetOrCreateService(intent.Component.Type);
                Write("start service " + intent.Component.Type.Name);
                service.OnStartCommand(intent, StartCommandFlags.None, ++_startId);
            });
            return intent.Component;
        }

        private static Service GetOrCreateService(Type type)
        {
            Service service;
            lock (RunningServices)
            {
                if (RunningServices.TryGetValue(type, out service)) return service;
                service = (Service)Activator.CreateInstance(type);
                RunningServices[type] = service;
            }
            Write("create service " + type.Name);
            service.OnCreate();
            return service;
        }

        internal static bool StopService(Intent intent)
        {
            if (intent.Component == null) return false;
            bool running;
            lock (RunningServices) running = RunningServices.ContainsKey(intent.Component.Type);
            MainThread.Current.Post(() =>
            {
                Service service;
                lock (RunningServices)
                {
                    if (!RunningServices.TryGetValue(intent.Component.Type, out service)) return;
                    RunningServices.Remove(intent.Component.Type);
                }
                Write("stop service " + intent.Component.Type.Name);
                service.OnDestroy();
            });
            return running;
        }

        // ---------------------------------------------------------------- app files

        private static IEnumerable<Type> AppTypes()
        {
            if (AppAssembly == null) return Enumerable.Empty<Type>();
            try { return AppAssembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static void ReadManifest(string path)
        {
            if (!File.Exists(path)) return;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(path).Root;
            PackageName = (string)manifest.Attribute("package") ?? PackageName;
            VersionName = (string)manifest.Attribute(android + "versionName") ?? VersionName;
        }

        /// <summary>The app's generated Resource class (a type named Resource with nested classes
        /// Layout, Id, Drawable ...).</summary>
        internal static Type ResourceClass
            => AppTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);

        internal static int? ResourceId(string type, string name)
        {
            var nested = ResourceClass?.GetNestedTypes().FirstOrDefault(n => string.Equals(n.Name, type, StringComparison.OrdinalIgnoreCase)
                || (type == "attr" && n.Name == "Attribute"));
            var field = nested?.GetField(name.Replace('.', '_'), BindingFlags.Public | BindingFlags.Static);
            return field == null ? (int?)null : (int)field.GetValue(null);
        }

        internal static string ResourceName(string type, int id)
        {
            var nested = ResourceClass?.GetNestedTypes().FirstOrDefault(n => string.Equals(n.Name, type, StringComparison.OrdinalIgnoreCase));
            return nested?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
        }
    }
}

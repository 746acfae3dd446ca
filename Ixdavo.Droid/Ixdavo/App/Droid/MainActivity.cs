/*
 * Hosts the Xamarin.Forms app on Android. OnCreate initialises the platform libraries, starts the
 * PubNub service, configures analytics, records the screen size, builds a Ninject kernel, points
 * the page factories at it, and then resolves and loads App from that kernel. The order matters:
 * the kernel's bindings must exist before App is resolved, and the notification channels are
 * created after the app loads. A "Page" string extra is routed straight to the app on first start,
 * or through a message when the running activity receives a new intent. The file also keeps a
 * bounded rolling log in AppSettings and declares the channel IDs it shares with the location
 * service.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Plugin.Permissions;
using FormsControls.Droid;
using TK.CustomMap.Droid;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using Plugin.DeviceInfo;
using IxriLia.App.Helpers;
using Ixdavo.App.Modules;
using Ixdavo.App.Interfaces;
using Ixdavo.App.Data.Services.GeoLocation;
using IxriLia;
using IxriLia.App;
using IxriLia.App.Droid;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Pages;
using IxriLia.App.Pages.Order;
using IxriLia.App.Pages.Drivers;
using IxriLia.App.Pages.Profile;
using IxriLia.App.Pages.Main;
using FFImageLoading.Forms.Platform;

using Xamarin.Essentials;
using Octane.Xamarin.Forms.VideoPlayer.Android;
using Microsoft.AppCenter.Crashes;
using Ninject;
using Ninject.Parameters;
using IxriLia.App.Droid.Services;

namespace Ixdavo.App.Droid
{
    /// <summary>
    /// Not the launcher activity and portrait only; screen size and orientation changes are
    /// declared as handled, so Android does not recreate the activity for them.
    /// </summary>
    [Activity(Label = "Ixdavo", Icon = "@mipmap/ic_launcher_ixdavo", Theme = "@style/MainTheme",MainLauncher = false, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Assigned the Ninject kernel during OnCreate, before LoadApplication, and stays null
        /// until then.
        /// </summary>
        public static StandardKernel Container { get; set; }

        /// <summary>
        /// Runs once per install. If the private preferences file lacks the "fixed" key, it deletes
        /// four data files from the personal folder (two of them named after the package) and then
        /// records the key. File.Delete does not throw for a missing file. If anything else throws,
        /// the exception is swallowed before the key is written, so the deletion is tried again on
        /// the next launch.
        /// </summary>
        void FixGoogleMapBug()
        {
            try
            {
                var prefs = GetSharedPreferences("google_bug_154855417", FileCreationMode.Private);
                if (!prefs.Contains("fixed"))
                {
                    var zoomTables = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ZoomTables.data");
                    var savedClientParameters = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SavedClientParameters.data.cs");
                    var serverControlledParameters = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DATA_ServerControlledParametersManager.data." + ApplicationContext.PackageName);
                    var serverControlledParametersV1 = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DATA_ServerControlledParametersManager.data.v1." + ApplicationContext.PackageName);
                    System.IO.File.Delete(zoomTables);
                    System.IO.File.Delete(savedClientParameters);
                    System.IO.File.Delete(serverControlledParameters);
                    System.IO.File.Delete(serverControlledParametersV1);
                    prefs.Edit().PutBoolean("fixed", true).Apply();
                }
            }
            catch (System.Exception)
            {
            }
        }
        public static string VersionName { get; set; }
        protected override void OnCreate(Bundle bundle)
        {
            // The tab and toolbar layouts are assigned before base.OnCreate so the Forms activity
            // uses them when it builds its layout.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.TabLayout;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            VersionName = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            base.OnCreate(bundle);

            CachedImageRenderer.Init(true);
            // Called before TKGoogleMaps.Init and Xamarin.FormsMaps.Init, so the files are already
            // gone when the map libraries start.
            FixGoogleMapBug();
            TKGoogleMaps.Init(this, bundle);
            Forms.Init(this, bundle);
            
            Main.Init(this);
            Xamarin.FormsMaps.Init(this, bundle);
            CrossCurrentActivity.Current.Init(this, bundle);
            CrossCurrentActivity.Current.Activity = this;
            Xamarin.Essentials.Platform.Init(this, bundle);
            FormsVideoPlayer.Init();
            // A failure to start the PubNub service is reported to App Center and does not stop
            // the rest of startup.
            try
            {
                Intent serviceIntent = new Intent(this, typeof(IxriLia.App.Droid.Services.PubNubService));
                StartService(serviceIntent);
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
            }
            Firebase.FirebaseApp.InitializeApp(this);
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.TrackingId = "YOUR_GA_TRACKING_ID";  // Your tracker ID
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppId = "com.ixrilia.app";
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppName = "Ixdavo";
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.Config.AppVersion = VersionTracking.CurrentVersion;
            Plugin.GoogleAnalytics.GoogleAnalytics.Current.InitTracker();

            // Stores raw pixel sizes and density-independent sizes; for example, a 1080 px wide
            // screen at density 2.625 gives 1080 / 2.625 = 411.43, which the int cast truncates to
            // 411.
            App.ScreenWidth = Resources.DisplayMetrics.WidthPixels;
            App.ScreenHeight = Resources.DisplayMetrics.HeightPixels;
            App.ScreenWidthDensityIndependent = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            App.ScreenHeightDensityIndependent = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);
            // Ninject's automatic extension loading is off, so the kernel is configured only by
            // ProgramModule and the explicit bindings below.
            var settings = new NinjectSettings { LoadExtensions = false };
            var kernel = new StandardKernel(settings, new ProgramModule());

            // Each factory receives a closure over the kernel, and nothing is resolved here: a
            // page is built by Ninject only when its factory is invoked. Values such as
            // successAction, orderId, shopId and paymentMethod are passed as named constructor
            // arguments, so the page constructors must use exactly those parameter names.
            DriverPageFactory.CreationClosure = () => kernel.Get<DriversMasterDetailPage>();
            LoginPageFactory.CreationClosure = (successAction) => kernel.Get<LoginPage>(new ConstructorArgument("successAction", successAction));
            InvitePageFactory.CreationClosure = () => kernel.Get<InvitePage>();
            DeliveryDetailsPageFactory.CreationClosure = (orderId) => kernel.Get<DeliveryDetailsPage>(new ConstructorArgument("orderId", orderId));

            DeliveryItemsPageFactory.CreationClosure = (orderId, shopId) =>
                kernel.Get<DeliveryItemsPage>(new ConstructorArgument("orderId", orderId), new ConstructorArgument("shopId", shopId));

            OrderPageFactory.CreationClosure = () => kernel.Get<OrderPage>();
            OrderCartPageFactory.CreationClosure = () => kernel.Get<OrderCartPage>();
            OrderMasterDetailsPageFactory.CreationClosure = () => kernel.Get<OrderMasterDetailPage>();
            OrderDetailsPageFactory.CreationClosure = () => kernel.Get<OrderDetailsPage>();
            OrderPaymentPageFactory.CreationClosure = (paymentMethod) => kernel.Get<OrderPaymentPage>(new ConstructorArgument("paymentMethod", paymentMethod));
            ShopSearchPageFactory.CreationClosure = () => kernel.Get<ShopSearchPage>();
            ReceiptPhotoPageFactory.CreationClosure = () => kernel.Get<ReceiptPhotoPage>();
            DriverMenuPageFactory.CreationClosure = () => kernel.Get<DriverMenuPage>();
            // These two pages get their EditPriceBoxViewModel assigned as a property after
            // resolution, not through the constructor.
            EnterPricePageFactory.CreationClosure = () =>
            {
                var page = kernel.Get<EnterPricePage>();
                page.ViewModel = kernel.Get<IxriLia.App.ViewModels.EditPriceBoxViewModel>();
                return page;
            };
            EditPriceBoxFactory.CreationClosure = () =>
            {
                var page = kernel.Get<EditPriceBox>();
                page.ViewModel = kernel.Get<IxriLia.App.ViewModels.EditPriceBoxViewModel>();
                return page;
            };
            AdminPageFactory.CreationClosure = () => kernel.Get<AdminPage>();
            WelcomePageFactory.CreationClosure = () => kernel.Get<WelcomePage>();
            MainPageFactory.CreationClosure = () => kernel.Get<MainMasterDetailPage>();
            OrderTrackingPageFactory.CreationClosure = () => kernel.Get<OrderTrackingPage>();
            OrderHistoryPageFactory.CreationClosure = () => kernel.Get<OrderHistoryPage>();
            ProfilePageFactory.CreationClosure = () => kernel.Get<ProfilePage>();
            MyMessagesPageFactory.CreationClosure = () => kernel.Get<MyMessagesPage>();
            Page1Factory.CreationClosure = () => kernel.Get<Page1>();

            // ServiceController receives this activity as its "context" constructor argument,
            // which ties it to this activity instance.
            kernel.Bind<IServiceController>().To<ServiceController>().WithConstructorArgument("context", this);

            kernel.Bind<IImageResizer>().To<ImageResizer>();
            kernel.Bind<ILocationSender>().To<LocationSender>();
            // Only the geolocator is bound as a singleton here; the other bindings use Ninject's
            // default transient scope and produce a new instance on each resolution.
            kernel.Bind<IIxdavoGeolocator>().To<IxdavoGeolocator>().InSingletonScope();
            kernel.Bind<IBatterySettings>().To<BatterySettingsImplementation>();
            
            var deviceInfo = CrossDeviceInfo.Current;

            // Published before App is resolved and loaded, so code that runs during application
            // start can reach the kernel.
            MainActivity.Container = kernel;

            Acr.UserDialogs.UserDialogs.Init(this);
            
            // Resolved only after all the bindings above are registered, because Ninject builds
            // App and its dependencies at this call.
            App app = kernel.Get<App>();
            LoadApplication(app);
            CreateNotificationChannel();

            // Cold-start path: a "Page" extra on the launching intent goes directly to the app,
            // while OnNewIntent handles the same extra when the activity already exists.
            String intentString = Intent.GetStringExtra("Page");
            if (!string.IsNullOrEmpty(intentString))
            {
                app.PushNotificationPage(intentString);
            }

            // The push token is stored only when Google Play services report Success; otherwise
            // PushToken is left unchanged.
            if(IsPlayServicesAvailable())
            {
                new AppSettings().PushToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            }
        }

        /// <summary>
        /// Keeps the AppSettings log bounded. A log longer than 1000 characters is cut to its last
        /// 1000, then a line stamped with the current time in "R" format is appended. For example,
        /// a 1200-character log becomes 1000 characters plus the new line, so the stored log can
        /// exceed 1000 by up to one entry.
        /// </summary>
        public static void Log(string settingsLog)
        {
            AppSettings settings = new AppSettings();
            if (settings.Log.Length > 1000)
            {
                settings.Log = settings.Log.Substring(settings.Log.Length - 1000);
            }
            settings.Log += System.String.Format("{0:R}: {1}\n", DateTime.Now, settingsLog);
        }

        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
                return false;
            else
                return true;
        }

        #region Android Override Functions
        /// <summary>
        /// Hands permission results to Plugin.Permissions so its pending permission requests can
        /// complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

        }

        /// <summary>
        /// Reached when the activity already exists and receives a new intent, for example when the
        /// location service's SingleTop notification is tapped. A null intent is ignored, and a
        /// "Page" extra is broadcast as a PushPage message instead of calling the app directly.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
           
            if (intent == null) return;

            String intentString = intent.GetStringExtra("Page");
            if (!string.IsNullOrEmpty(intentString))
            {
                MessagingHelper.Send<object>(this, MessagingHelper.Message.PushPage, intentString);
            }
        }

        #endregion

        /// <summary>
        /// Notification channels exist only from Android 8.0 (API 26), so below that this returns
        /// without doing anything. Creating a channel whose ID already exists only updates its name
        /// and description, so this can run on every OnCreate, but changed sound or vibration
        /// settings do not reach channels that were already created.
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.O)
                return;

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            CreateMessagesChannel(notificationManager);
            CreateSilentChannel(notificationManager);
            CreateForegroundServiceChannel(notificationManager);
        }

        private static void CreateForegroundServiceChannel(NotificationManager notificationManager)
        {
            // A silent channel with no vibration, used by GeolocationService for its ongoing
            // foreground notification.
            var foregroundServiceChannel = new NotificationChannel(NotificationChannels.FOREGROUND_SERVICE_CHANNEL_ID, "Ixdavo Driver Alert", NotificationImportance.Default) { Description = "Ixdavo Driver Alert" };
            foregroundServiceChannel.EnableVibration(false);
            foregroundServiceChannel.SetSound(null, null);
            notificationManager.CreateNotificationChannel(foregroundServiceChannel);
        }

        private static void CreateMessagesChannel(NotificationManager notificationManager)
        {
            var messagesChannel = new NotificationChannel(NotificationChannels.IXDAVO_CHANNEL_ID, "Ixdavo Messages", NotificationImportance.Default) { Description = "Ixdavo Messages" };
            messagesChannel.EnableVibration(true);
            var vibrationPattern = new System.Collections.Generic.List<long>();

            // Produces the ten values 510, 460, ..., 60 and stops once i reaches 50. Android reads
            // the first value as the delay before vibrating, then alternating on and off durations
            // in milliseconds.
            for (int i = 510; i > 50; i -= 50)
            {
                vibrationPattern.Add(i);
            }

            messagesChannel.SetVibrationPattern(vibrationPattern.ToArray());

            var audioAttributes = new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.Notification).Build();
            messagesChannel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), audioAttributes);
            notificationManager.CreateNotificationChannel(messagesChannel);
        }

        private static void CreateSilentChannel(NotificationManager notificationManager)
        {
            // Same importance as the messages channel, but with no sound and no vibration.
            var silentChannel = new NotificationChannel(NotificationChannels.IXDAVO_SILENT_CHANNEL_ID, "Ixdavo Background", NotificationImportance.Default) { Description = "Ixdavo Background Messaging" };
            silentChannel.EnableVibration(false);
            silentChannel.SetSound(null, null);
            notificationManager.CreateNotificationChannel(silentChannel);
        }

    }

    /// <summary>
    /// Channel IDs shared by MainActivity, which creates the channels, and GeolocationService,
    /// which posts to the foreground service channel.
    /// </summary>
    public class NotificationChannels
    {
        public static readonly string IXDAVO_CHANNEL_ID = "ixdavo_notification";
        public static readonly string IXDAVO_SILENT_CHANNEL_ID = "ixdavo_silent";
        public static readonly string FOREGROUND_SERVICE_CHANNEL_ID = "driver_tracking_notification";
    }
}

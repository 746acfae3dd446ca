// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity (LoadApplication, the
// layout resources), Forms.Init (platform services on the phone's main thread, device info,
// system styles, registration of [assembly: ExportRenderer] and [assembly: Dependency]), the
// renderer base classes the Droid renderers derive from, ExportRendererAttribute, ToAndroid and
// app indexing (a link to a host the app registered opens the app).
// Renderers are registered as Forms would register them; the phone does not draw with them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Ixdavo.Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using FormsApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms
{
    /// <summary>[assembly: ExportRenderer(typeof(View), typeof(Renderer))]: registered by Forms.Init.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was initialised with.</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;

            Device.PlatformServices = new PhonePlatformServices();
            // The idiom is always Phone here, whatever the screen size; Forms on Android reports
            // Tablet for large screens.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneDeviceInfo(activity.Resources.DisplayMetrics);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();
            // Renderers and [assembly: Dependency] of every loaded assembly, as Forms.Init does.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>The activity that hosts the Forms app. LoadApplication makes the app current,
    /// starts it and shows it (Current / LoadedApplication, read by the phone).</summary>
    public class FormsAppCompatActivity : AActivity
    {
        private FormsApplication _application;
        private bool _paused;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>The activity showing the Forms app, null until LoadApplication.</summary>
        public static FormsAppCompatActivity Current { get; private set; }

        /// <summary>The Forms app being shown, null until LoadApplication.</summary>
        public static FormsApplication LoadedApplication { get; private set; }

        public static event Action<FormsApplication> ApplicationLoaded;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        protected void LoadApplication(FormsApplication application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (FormsApplication.Current == null) FormsApplication.Current = application;
            _application = application;
            Current = this;
            LoadedApplication = application;
            application.SetAppIndexingProvider(new PhoneAppLinks());
            application.SendStart();
            CheckForAppLink(Intent);
            ApplicationLoaded?.Invoke(application);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private void CheckForAppLink(Intent intent)
        {
            if (_application == null || intent?.Action != Intent.ActionView || intent.Data == null) return;
            if (!Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var link)) return;
            if (PhoneAppLinks.Handles(link)) _application.SendOnAppLinkRequestReceived(link);
            else PhoneDevice.Report("open " + link);
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused) return;
            _paused = false;
            _application?.SendResume();
        }

        /// <summary>Back goes to the top modal page, else to the main page (a navigation page
        /// pops, a flyout closes); when nothing takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var main = _application?.MainPage;
            if (main != null)
            {
                var modal = main.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                    return;
                }
                if (main.SendBackButtonPressed()) return;
            }
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Current == this) Current = null;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault) return new global::Android.Graphics.Color(0, 0, 0, 255);
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

    // ------------------------------------------------------------------ renderers

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>A renderer: a native view group for one Forms element. SetElement raises
    /// OnElementChanged; the element's property changes reach OnElementPropertyChanged.</summary>
    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            RemoveAllViews();
            if (control != null) AddView(control);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(CreateNativeControl());
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        [Obsolete("Use ButtonRenderer(Context) instead.")]
        public ButtonRenderer() : base(Forms.Context) { }

        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // Only the text reaches the native button in this stub; the Forms renderer also
            // carries over colours, font, image and the click.
            if (Control != null && e.NewElement != null) Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName && Control != null) Control.Text = Element.Text;
        }
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
    {
        public SearchBarRenderer(Context context) : base(context) { }

        [Obsolete("Use SearchBarRenderer(Context) instead.")]
        public SearchBarRenderer() : base(Forms.Context) { }

        protected override global::Android.Widget.SearchView CreateNativeControl() => new global::Android.Widget.SearchView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            // Only the text reaches the native search view here; the Forms renderer also carries
            // over placeholder, colours and the search command.
            if (Control != null && e.NewElement != null) Control.Query = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == SearchBar.TextProperty.PropertyName && Control != null) Control.Query = Element.Text;
        }
    }

    /// <summary>The scroll view's native view: holds one child, the native content.</summary>
    public class ScrollViewRenderer : AViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context) : base(context) { }

        [Obsolete("Use ScrollViewRenderer(Context) instead.")]
        public ScrollViewRenderer() : base(Forms.Context) { }

        public VisualElement Element { get; private set; }

        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            // The child is an empty frame layout, unlike the Forms renderer, which is itself a
            // native scroll view holding the rendered content.
            if (ChildCount == 0 && element != null) AddView(new global::Android.Widget.FrameLayout(Context));
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
    }

    // ------------------------------------------------------------------ platform services

    /// <summary>App indexing: the links the app registers. A link to the host of one of them
    /// opens the app; any other link opens in the browser.</summary>
    internal class PhoneAppLinks : IAppIndexingProvider, IAppLinks
    {
        private static readonly HashSet<string> Hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public IAppLinks AppLinks => this;

        public static bool Handles(Uri link)
        {
            lock (Hosts) return Hosts.Contains(link.Host);
        }

        public void RegisterLink(IAppLinkEntry appLink)
        {
            lock (Hosts) Hosts.Add(appLink.AppLinkUri.Host);
        }

        public void DeregisterLink(IAppLinkEntry appLink) => DeregisterLink(appLink.AppLinkUri);

        public void DeregisterLink(Uri appLinkUri)
        {
            lock (Hosts) Hosts.Remove(appLinkUri.Host);
        }
    }

    /// <summary>Forms' link to the phone: the main thread is Ixdavo.Stubs.MainThread.</summary>
    internal class PhonePlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainThread.Current.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub; Forms on Android reports Dark when the system's night mode is
        /// on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Current.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        /// <summary>The loaded assemblies, with the app's and its references loaded first.</summary>
        public Assembly[] GetAssemblies()
        {
            var app = global::Android.App.AndroidHost.AppAssembly;
            if (app != null)
            {
                foreach (var reference in app.GetReferencedAssemblies())
                {
                    try { Assembly.Load(reference); } catch (Exception) { }
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>Only this machine is fetched from (loopback, or the IXDAVO_API host); any
        /// other address gives no stream.</summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var api = Environment.GetEnvironmentVariable("IXDAVO_API");
            // Forms itself fetches from any address; here anything but loopback or the IXDAVO_API
            // host gives null before a request is made.
            var allowed = uri.IsLoopback || (Uri.TryCreate(api, UriKind.Absolute, out var apiUri) && apiUri.Host == uri.Host);
            if (!allowed) return null;
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;
                var memory = new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                return memory;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneIsolatedStorage();

        /// <summary>
        /// Only reports the link through PhoneDevice; Forms on Android starts a view intent so that
        /// another app opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneDevice.Report("open " + uri);

        /// <summary>The callback runs on the main thread after each interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainThread.Current.Post(() =>
            {
                var again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                    {
                        lock (Timers) Timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            lock (Timers) Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            PhoneDevice.Report("quit");
            FormsAppCompatActivity.Current?.Finish();
        }

        /// <summary>No native measuring: a fixed small size within the constraints.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(40, heightConstraint)));
    }

    /// <summary>Animation frames: every 16 ms on the main thread while animations run.</summary>
    internal class PhoneTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer = _timer ?? new Timer(_ => MainThread.Current.Post(() => SendSignals(-1)), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    internal class PhoneDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Util.DisplayMetrics _metrics;

        public PhoneDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            _metrics = metrics;
            // Set once to Portrait and never updated here; Forms on Android follows the
            // orientation when the configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }

    /// <summary>Device.Styles: the system text styles.</summary>
    public class PhoneSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = TextStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = TextStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = TextStyle(16);
            dictionary[Device.Styles.CaptionStyleKey] = TextStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = TextStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return dictionary;
        }

        private static Style TextStyle(double size)
            => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
    }

    /// <summary>Forms' isolated store: a folder in the app's data folder.</summary>
    internal class PhoneIsolatedStorage : IIsolatedStorageFile
    {
        private static string Full(string path) => Path.Combine(PhoneDevice.DataDir, "isolated", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

// Stand-in for the Android start-up calls of the libraries the Droid head initialises:
// Plugin.CurrentActivity, FormsControls.Droid, TK.CustomMap.Droid, FFImageLoading.Forms.Platform,
// Octane.Xamarin.Forms.VideoPlayer.Android and Xamarin.FormsMaps (Xamarin.Forms.Maps.Android).
// Their Forms-side views are the Forms stand-ins; on the phone these Init calls have nothing to set up.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}

namespace FormsControls.Droid
{
    public static class Main
    {
        public static void Init(Context context) { }
    }
}

namespace TK.CustomMap.Droid
{
    public static class TKGoogleMaps
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Android
{
    public static class FormsVideoPlayer
    {
        public static void Init() { }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}

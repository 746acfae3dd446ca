using Android.App;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace IxriLia.App.Droid
{
    // Keeps the current-activity plugin pointing at the most recently created, started or resumed
    // activity.
    [Application(Debuggable = false)]
#pragma warning disable CA1010 // Generic interface should also be implemented
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
#pragma warning restore CA1010 // Generic interface should also be implemented
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to build the managed wrapper around the Java
        /// application object.
        /// </summary>
        public MainApplication(System.IntPtr handle, JniHandleOwnership transfer)
          :base(handle, transfer)
        {
            
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Registered before any activity starts, so the first activity's callbacks are also
            // seen.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Pause, stop and destroy leave the reference as it is, so it can still point at an
            // activity that is no longer shown.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            
        }

        public void OnActivityPaused(Activity activity)
        {
            
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            
        }
    }
}

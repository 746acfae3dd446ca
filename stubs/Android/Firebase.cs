// Stand-in for Firebase (Xamarin.Firebase.Common / Iid; of Messaging only the namespace, which the
// Droid code names in a using) and Google Play services' availability check (Android.Gms.Common).
// Play services are always available; Firebase hands out a push token, kept in the app's
// preferences; a newly made token reaches the app's instance-id service through OnTokenRefresh, as
// on a fresh install.
using System;
using Android.App;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private static FirebaseApp _instance;

        /// <summary>Makes the push token on the first run; the app's instance-id service then hears
        /// OnTokenRefresh (queued on the main thread).</summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            if (_instance != null) return _instance;
            _instance = new FirebaseApp();
            if (Iid.FirebaseInstanceId.Instance.StoredToken == null)
            {
                Iid.FirebaseInstanceId.Instance.NewToken();
                Ixdavo.Stubs.MainThread.Current.Post(AndroidHost.SendTokenRefresh);
            }
            return _instance;
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private const string Preferences = "com.google.firebase.iid";

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The push token, made on first use.</summary>
        public string Token => StoredToken ?? NewToken();

        internal string StoredToken
            => Android.Content.SharedPreferences.Open(Preferences).GetString("token", null);

        internal string NewToken()
        {
            var token = "fcm-" + Guid.NewGuid().ToString("N");
            Android.Content.SharedPreferences.Open(Preferences).Edit().PutString("token", token).Commit();
            return token;
        }
    }

    /// <summary>Hears token refreshes; AndroidHost calls OnTokenRefresh on the app's subclass
    /// that filters com.google.firebase.INSTANCE_ID_EVENT.</summary>
    public abstract class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }

        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Messaging
{
    /// <summary>Push messages from Firebase; the app subclasses none, so nothing is delivered. Kept
    /// so that the namespace, which the Droid code names in a using, exists.</summary>
    public abstract class FirebaseMessagingService : Service
    {
        public override Android.OS.IBinder OnBind(Intent intent) => null;
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }
}

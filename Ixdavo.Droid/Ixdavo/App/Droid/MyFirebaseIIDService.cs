/*
 * Handles Firebase push-token refreshes: the new token is written to logcat and the rolling
 * settings log, stored in AppSettings.PushToken, and registered through PubNubService.
 */
using Android.Util;
using Android.App;
using Firebase.Iid;
using Firebase.Messaging;
using IxriLia.App.Model.Helpers;

using Android.Content;
using IxriLia.App.Droid.Services;

namespace Ixdavo.App.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug(TAG, "Refreshed token: " + refreshedToken);

            MainActivity.Log("Refreshed token: " + refreshedToken);
            SendRegistrationToServer(refreshedToken);
        }

        // PubNub is initialised with this service as context and its notification manager before
        // the token is stored and sent.
        void SendRegistrationToServer(string token)
        {
            PubNubService.InitialisePubnub(this, GetSystemService(Context.NotificationService) as NotificationManager);
            AppSettings settings = new AppSettings();
            settings.PushToken = token;

            PubNubService.SendFirebaseRegistrationToPubNubServer(token);
        }
    }
}

using Android.App;
using Android.Content;
using Android.Media;
using PubnubApi;
using System;
using System.Linq;
using Ixdavo.App.Data.Models;
using Ixdavo.App.Droid;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Droid;

namespace IxriLia.App.Droid.Services
{
    /// <summary>
    /// Started service that owns the single shared PubNub client. Messages on the subscribed
    /// channels are shown as notifications.
    /// </summary>
    [Service]
    public class PubNubService : Service
    {
        /// <summary>
        /// Static and set once per process, and ServiceController uses it too. It stays null until
        /// InitialisePubnub runs.
        /// </summary>
        public static Pubnub Pubnub;

        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10531;

        public PubNubService()
        { }

        public static void InitialisePubnub(Context context, NotificationManager notificationManager)
        {
            // Later OnStartCommand calls return here, so the listener is added only once and a
            // message is not shown twice.
            if(Pubnub != null)
            {
                return; // Already set
            }

            PNConfiguration pnConfiguration = new PNConfiguration()
            {
                SubscribeKey = "YOUR_PUBNUB_SUBSCRIBE_KEY",
                LogVerbosity = PNLogVerbosity.BODY,
                ReconnectionPolicy = PNReconnectionPolicy.LINEAR,
                Secure = true
            };

            Pubnub = new Pubnub(pnConfiguration);

            // Only the message handler does any work. Presence events are ignored, and status
            // changes are left to the LINEAR reconnection policy.
            SubscribeCallbackExt pubnubSubscribeCallback = new SubscribeCallbackExt(
            (pubnubObj, message) =>
            {
                if (message != null)
                {
                    // Handle new message stored in message.Message
                    PubNubMessage data = JsonHelper.Deserialize<PubNubMessage>(message.Message.ToString());

                    // The message must be JSON that deserializes with pn_gcm.data set. The context
                    // and manager are the ones captured at the first initialisation and are reused
                    // for every later message.
                    NotificationDisplay.ReceiveNotification(data.pn_gcm.data, context, notificationManager);
                }
            },
            (pubnubObj, presenceResult) =>
            {
            },
            (pubnubObj, statusResult) =>
            {
                switch (statusResult.Category)
                {
                    case PNStatusCategory.PNConnectedCategory:
                        //connect event
                        break;
                    case PNStatusCategory.PNUnexpectedDisconnectCategory:
                        //reconnect after - automatic
                        break;
                    default:
                        break;
                }
            });

            Pubnub.AddListener(pubnubSubscribeCallback);

            SubscribePubNubSocket();
        }

        public static void SendFirebaseRegistrationToPubNubServer()
        {
            AppSettings appSettings = new AppSettings();

            if (!string.IsNullOrEmpty(appSettings.PushToken))
            {
                SendFirebaseRegistrationToPubNubServer(appSettings.PushToken);
            }
        }

        public static void SendFirebaseRegistrationToPubNubServer(string token)
        {
            // The same tag list is passed to the audit callback and then subscribed to.
            var tags = NotificationHelper.GetTags().ToArray();

            // Lists the channels already provisioned for this push token; the callback receives
            // the token and the expected tags.
            Pubnub.AuditPushChannelProvisions()
                .DeviceId(token)
                .Async(new PNPushListChannelsCallback(token, tags));

            SubscribePubNubSocket();
        }

        public static void SubscribePubNubSocket()
        {
            //subscribe to channels, which includes default channels and private user channel, using the saved push token
            var tags = NotificationHelper.GetTags().ToArray();

            // Channels are the tags from NotificationHelper: default channels plus the user's
            // private one.
            Pubnub.Subscribe<string>().Channels(tags).Execute();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            InitialisePubnub(this, GetSystemService(NotificationService) as NotificationManager);

            // Sticky, so Android restarts the service after killing it and calls this again with a
            // null intent, which InitialisePubnub never reads.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Only started, never bound.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            // This is the communication channel the activity will use to talk with the service.
            // In our case we don't need it so we return NULL.
            return null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}

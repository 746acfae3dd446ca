/*
 * Models push-notification data. NotificationData holds a notification's fields as strings, and
 * PubNubMessage nests a GCM data payload under pn_gcm and an APNs alert under pn_apns.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixdavo.App.Data.Models
{
    public class Notification
    { public Notification()
        {
        }
    }
    public class NotificationData
    {
        public string title { get; set; } = "";
        public string msg { get; set; } = "";
        public string phonehome { get; set; } = "";
        public string trackseconds { get; set; } = "";
        public string accuracy { get; set; } = "";
        public string page { get; set; } = "";
        public string inviteid { get; set; } = "";

        public NotificationData()
        {

        }

        /// <summary>
        /// Copies only the seven known keys from the dictionary, and extra keys are ignored. Absent
        /// keys keep their empty-string defaults, so {"title":"Hi"} gives title "Hi" and every
        /// other field "". A null dictionary throws on the first ContainsKey call.
        /// </summary>
        public NotificationData(IDictionary<string, string> remoteMessage)
        {

            if (remoteMessage.ContainsKey("title")) { this.title = remoteMessage["title"]; }
            if (remoteMessage.ContainsKey("msg")) { this.msg = remoteMessage["msg"]; };
            if (remoteMessage.ContainsKey("inviteid")) { this.inviteid = remoteMessage["inviteid"]; }
            if (remoteMessage.ContainsKey("page")) { this.page = remoteMessage["page"]; }
            if (remoteMessage.ContainsKey("phonehome")) { this.phonehome = remoteMessage["phonehome"]; };
            if (remoteMessage.ContainsKey("trackseconds")) { this.trackseconds = remoteMessage["trackseconds"]; };
            if (remoteMessage.ContainsKey("accuracy"))  {   this.accuracy = remoteMessage["accuracy"]; };

        }

        /// <summary>
        /// Neither constructor sets this, so it stays false until a caller sets it.
        /// </summary>
        public bool fromPushNotification { get; set; }
    }


    public class PnGcm
    {
        public NotificationData data { get; set; }
    }
    public class Aps
    {
        public string alert { get; set; }
    }
    public class PnApns
    {
        public Aps aps { get; set; }
    }

    public class PubNubMessage
    {
        public PnGcm pn_gcm { get; set; }
        public PnApns pn_apns { get; set; }
        public bool pn_debug { get; set; }
    }
}

// Stand-in for PubNub (PubnubApi): the request builders the app chains (subscribe, push channel
// audit/add/remove). This replacement talks to the server replacement (stubs/Server) at the
// address in IXDAVO_API.
using System;
using System.Linq;
using System.Net.Http;

namespace PubnubApi
{
    /// <summary>Pubnub.Subscribe&lt;T&gt;().Channels(...).Execute().</summary>
    public class SubscribeOperation<T>
    {
        private readonly Pubnub _pubnub;
        private string[] _channels = new string[0];

        internal SubscribeOperation(Pubnub pubnub)
        {
            _pubnub = pubnub;
        }

        public SubscribeOperation<T> Channels(string[] channels)
        {
            _channels = channels ?? new string[0];
            return this;
        }

        /// <summary>
        /// Makes these channels the subscribed set (replacing the previous set) and starts the
        /// subscribe loop if it is not running. Returns at once.
        /// </summary>
        public void Execute()
        {
            _pubnub.SubscribeChannels(_channels);
        }
    }

    /// <summary>Pubnub.AuditPushChannelProvisions().DeviceId(token).Async(callback): GET pubnub/push/{deviceId}.</summary>
    public class AuditPushChannelOperation
    {
        private readonly Pubnub _pubnub;
        private string _deviceId;

        internal AuditPushChannelOperation(Pubnub pubnub)
        {
            _pubnub = pubnub;
        }

        public AuditPushChannelOperation DeviceId(string deviceId)
        {
            _deviceId = deviceId;
            return this;
        }

        public void Async(PNCallback<PNPushListProvisionsResult> callback)
        {
            if (string.IsNullOrEmpty(_deviceId))
            {
                _pubnub.Refuse(callback);
                return;
            }

            _pubnub.Request(HttpMethod.Get, "pubnub/push/" + Uri.EscapeDataString(_deviceId), callback, body =>
            {
                var result = new PNPushListProvisionsResult();
                var channels = Pubnub.ParseJson(body);
                foreach (var channel in channels.Children())
                {
                    result.Channels.Add(channel.ToString());
                }
                return result;
            });
        }
    }

    /// <summary>Pubnub.AddPushNotificationsOnChannels()...Async(callback): POST pubnub/push/{deviceId}/add?channels=a,b.</summary>
    public class AddPushChannelOperation
    {
        private readonly Pubnub _pubnub;
        private string _deviceId;
        private string[] _channels = new string[0];

        internal AddPushChannelOperation(Pubnub pubnub)
        {
            _pubnub = pubnub;
        }

        /// <summary>Kept for the call's sake: the server keeps one channel list per device.</summary>
        public AddPushChannelOperation PushType(PNPushType pushType)
        {
            // The push type is dropped here, while PubNub's client sends it with the request (GCM
            // as type=gcm).
            return this;
        }

        public AddPushChannelOperation Channels(string[] channels)
        {
            _channels = channels ?? new string[0];
            return this;
        }

        public AddPushChannelOperation DeviceId(string deviceId)
        {
            _deviceId = deviceId;
            return this;
        }

        public void Async(PNCallback<PNPushAddChannelResult> callback)
        {
            if (string.IsNullOrEmpty(_deviceId) || _channels.Length == 0)
            {
                _pubnub.Refuse(callback);
                return;
            }

            _pubnub.Request(HttpMethod.Post,
                "pubnub/push/" + Uri.EscapeDataString(_deviceId) + "/add?channels=" + Pubnub.ChannelList(_channels),
                callback, body => Pubnub.IsFalse(body) ? null : new PNPushAddChannelResult());
        }
    }

    /// <summary>Pubnub.RemovePushNotificationsFromChannels()...Async(callback): POST pubnub/push/{deviceId}/remove?channels=a,b.</summary>
    public class RemovePushChannelOperation
    {
        private readonly Pubnub _pubnub;
        private string _deviceId;
        private string[] _channels = new string[0];

        internal RemovePushChannelOperation(Pubnub pubnub)
        {
            _pubnub = pubnub;
        }

        /// <summary>Kept for the call's sake: the server keeps one channel list per device.</summary>
        public RemovePushChannelOperation PushType(PNPushType pushType)
        {
            return this;
        }

        public RemovePushChannelOperation Channels(string[] channels)
        {
            _channels = channels ?? new string[0];
            return this;
        }

        public RemovePushChannelOperation DeviceId(string deviceId)
        {
            _deviceId = deviceId;
            return this;
        }

        public void Async(PNCallback<PNPushRemoveChannelResult> callback)
        {
            if (string.IsNullOrEmpty(_deviceId) || _channels.Length == 0)
            {
                _pubnub.Refuse(callback);
                return;
            }

            _pubnub.Request(HttpMethod.Post,
                "pubnub/push/" + Uri.EscapeDataString(_deviceId) + "/remove?channels=" + Pubnub.ChannelList(_channels),
                callback, body => Pubnub.IsFalse(body) ? null : new PNPushRemoveChannelResult());
        }
    }
}

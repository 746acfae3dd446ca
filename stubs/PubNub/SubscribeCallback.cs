// Stand-in for PubNub (PubnubApi): the listeners of a subscription. This replacement talks to
// the server replacement (stubs/Server) at the address in IXDAVO_API.
using System;

namespace PubnubApi
{
    /// <summary>
    /// A listener added with Pubnub.AddListener. Its methods are called on the subscribe loop's
    /// thread-pool thread, one message at a time, in the order the server gave them.
    /// </summary>
    public abstract class SubscribeCallback
    {
        public abstract void Message(Pubnub pubnub, PNMessageResult<object> message);

        public abstract void Presence(Pubnub pubnub, PNPresenceEventResult presence);

        public abstract void Status(Pubnub pubnub, PNStatus status);
    }

    /// <summary>A listener made of three delegates; a null delegate is skipped.</summary>
    public class SubscribeCallbackExt : SubscribeCallback
    {
        private readonly Action<Pubnub, PNMessageResult<object>> _message;
        private readonly Action<Pubnub, PNPresenceEventResult> _presence;
        private readonly Action<Pubnub, PNStatus> _status;

        public SubscribeCallbackExt(
            Action<Pubnub, PNMessageResult<object>> messageCallback,
            Action<Pubnub, PNPresenceEventResult> presenceCallback,
            Action<Pubnub, PNStatus> statusCallback)
        {
            _message = messageCallback;
            _presence = presenceCallback;
            _status = statusCallback;
        }

        public override void Message(Pubnub pubnub, PNMessageResult<object> message)
        {
            _message?.Invoke(pubnub, message);
        }

        public override void Presence(Pubnub pubnub, PNPresenceEventResult presence)
        {
            _presence?.Invoke(pubnub, presence);
        }

        public override void Status(Pubnub pubnub, PNStatus status)
        {
            _status?.Invoke(pubnub, status);
        }
    }
}

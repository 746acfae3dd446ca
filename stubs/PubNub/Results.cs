// Stand-in for PubNub (PubnubApi): results, statuses and the callback of asynchronous requests.
// This replacement talks to the server replacement (stubs/Server) at the address in IXDAVO_API.
using System.Collections.Generic;

namespace PubnubApi
{
    public enum PNStatusCategory
    {
        PNUnknownCategory = 0,
        /// <summary>A request (push audit/add/remove) was answered.</summary>
        PNAcknowledgmentCategory,
        /// <summary>The server refused a request (a non-success HTTP status).</summary>
        PNBadRequestCategory,
        /// <summary>The server could not be reached or its answer could not be read.</summary>
        PNNetworkIssuesCategory,
        /// <summary>The first subscribe poll succeeded.</summary>
        PNConnectedCategory,
        /// <summary>A subscribe poll succeeded after a failure.</summary>
        PNReconnectedCategory,
        /// <summary>A subscribe poll failed; the loop retries as the reconnection policy says.</summary>
        PNUnexpectedDisconnectCategory
    }

    /// <summary>How a request or the subscription went.</summary>
    public class PNStatus
    {
        public PNStatusCategory Category { get; set; }

        /// <summary>True when the request failed.</summary>
        public bool Error { get; set; }
    }

    /// <summary>A message published on a subscribed channel.</summary>
    public class PNMessageResult<T>
    {
        /// <summary>
        /// The published message. For T = object it is a Newtonsoft JToken, so ToString() gives
        /// the message's JSON text (or, for a message that is a JSON string, the string itself).
        /// </summary>
        public T Message { get; set; }
    }

    /// <summary>A presence event. The server replacement sends none, so listeners never get one.</summary>
    public class PNPresenceEventResult
    {
    }

    /// <summary>The channels provisioned for a device's push token.</summary>
    public class PNPushListProvisionsResult
    {
        public List<string> Channels { get; set; } = new List<string>();
    }

    public class PNPushAddChannelResult
    {
    }

    public class PNPushRemoveChannelResult
    {
    }

    /// <summary>
    /// Receives the answer of an asynchronous request, on a thread-pool thread. On failure result
    /// is null and status.Error is true.
    /// </summary>
    public abstract class PNCallback<T>
    {
        public abstract void OnResponse(T result, PNStatus status);
    }
}

// Stand-in for PubNub (PubnubApi): the client's configuration. This replacement talks to the
// server replacement (stubs/Server) at the address in IXDAVO_API instead of PubNub's network.
namespace PubnubApi
{
    /// <summary>
    /// The settings a Pubnub client is made with. The keys are kept but not checked: the server
    /// replacement needs none. Secure is kept too; the scheme comes from IXDAVO_API.
    /// </summary>
    public class PNConfiguration
    {
        public string SubscribeKey { get; set; }

        public PNLogVerbosity LogVerbosity { get; set; } = PNLogVerbosity.NONE;

        /// <summary>What the subscribe loop does after a failed poll (see PNReconnectionPolicy).</summary>
        public PNReconnectionPolicy ReconnectionPolicy { get; set; } = PNReconnectionPolicy.LINEAR;

        public bool Secure { get; set; } = true;
    }

    /// <summary>BODY writes each request and answer to System.Diagnostics.Trace.</summary>
    public enum PNLogVerbosity
    {
        NONE = 0,
        BODY = 1
    }

    /// <summary>
    /// After a failed subscribe poll: LINEAR (the policy the app sets) retries after the same short
    /// delay each time; the subscribe loop does so whatever the setting.
    /// </summary>
    public enum PNReconnectionPolicy
    {
        LINEAR = 1
    }

    /// <summary>The push service a device's channels are provisioned for; the server keeps one list per device.</summary>
    public enum PNPushType
    {
        GCM = 1
    }
}

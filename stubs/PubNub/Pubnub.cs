// Stand-in for PubNub (PubnubApi): the client. This replacement talks to the server replacement
// (stubs/Server) at the address in the environment variable IXDAVO_API (unset:
// http://127.0.0.1:5080/), so a message published there reaches the app's listeners:
//   POST pubnub/publish/{channel}                          (publishing is the server's part)
//   GET  pubnub/subscribe?channels=a,b&timetoken=N         long poll -> {Timetoken, Messages[]}
//   GET  pubnub/push/{deviceId}                            -> ["channel", ...]
//   POST pubnub/push/{deviceId}/add?channels=a,b           -> true
//   POST pubnub/push/{deviceId}/remove?channels=a,b        -> true
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PubnubApi
{
    public class Pubnub
    {
        private const string DefaultAddress = "http://127.0.0.1:5080/";

        /// <summary>The server holds a subscribe poll up to 20 s; a poll with no answer after this has failed.</summary>
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(35);
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan LinearDelay = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan EmptyServerDelay = TimeSpan.FromSeconds(1);

        private static readonly HttpClient Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly PNConfiguration _config;
        private readonly Uri _baseAddress;
        private readonly List<SubscribeCallback> _listeners = new List<SubscribeCallback>();

        private readonly object _gate = new object();
        private string[] _channels = new string[0];
        private CancellationTokenSource _pollCts; // cancelled when the channel set changes
        private bool _looping;
        private long _timetoken;                  // only the subscribe loop touches it

        public Pubnub(PNConfiguration config)
        {
            _config = config ?? new PNConfiguration();
            _baseAddress = ServerAddress();
        }

        /// <summary>IXDAVO_API, with a trailing slash; unset or not an absolute address: http://127.0.0.1:5080/.</summary>
        private static Uri ServerAddress()
        {
            var address = Environment.GetEnvironmentVariable("IXDAVO_API");
            if (string.IsNullOrWhiteSpace(address))
            {
                address = DefaultAddress;
            }
            address = address.Trim();
            if (!address.EndsWith("/"))
            {
                address += "/";
            }
            return Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri : new Uri(DefaultAddress);
        }

        public bool AddListener(SubscribeCallback listener)
        {
            if (listener == null)
            {
                return false;
            }
            lock (_listeners)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
            return true;
        }

        public SubscribeOperation<T> Subscribe<T>()
        {
            return new SubscribeOperation<T>(this);
        }

        public AuditPushChannelOperation AuditPushChannelProvisions()
        {
            return new AuditPushChannelOperation(this);
        }

        public AddPushChannelOperation AddPushNotificationsOnChannels()
        {
            return new AddPushChannelOperation(this);
        }

        public RemovePushChannelOperation RemovePushNotificationsFromChannels()
        {
            return new RemovePushChannelOperation(this);
        }

        // ---- subscribe ----

        internal void SubscribeChannels(string[] channels)
        {
            var wanted = channels.Where(c => c != null).Distinct().ToArray();
            lock (_gate)
            {
                bool same = wanted.Length == _channels.Length && !wanted.Except(_channels).Any();
                if (same && (_looping || wanted.Length == 0))
                {
                    return; // nothing changes; the poll under way goes on
                }

                // Unlike PubNub's client, where Subscribe adds channels to those already
                // subscribed and only Unsubscribe drops any, this stub makes the given channels
                // the whole set, so a channel left out of a later call stops being polled.
                _channels = wanted;
                _pollCts?.Cancel(); // the loop polls again at once with the new set

                if (!_looping)
                {
                    _looping = true;
                    Task.Run(SubscribeLoop);
                }
            }
        }

        private async Task SubscribeLoop()
        {
            bool connected = false, everConnected = false, failed = false;

            while (true)
            {
                string[] channels;
                CancellationTokenSource pollCts;
                lock (_gate)
                {
                    _pollCts?.Dispose();
                    _pollCts = new CancellationTokenSource();
                    pollCts = _pollCts;
                    channels = _channels;
                }

                if (channels.Length == 0)
                {
                    await WaitAsync(Timeout.InfiniteTimeSpan, pollCts.Token); // until a new channel set
                    continue;
                }

                long requested = _timetoken;
                JToken answer;
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(pollCts.Token))
                {
                    timeout.CancelAfter(PollTimeout);
                    try
                    {
                        var url = "pubnub/subscribe?channels=" + ChannelList(channels) + "&timetoken=" + requested;
                        var (code, body) = await SendAsync(HttpMethod.Get, url, timeout.Token);
                        if (code < 200 || code > 299)
                        {
                            throw new HttpRequestException("subscribe answered " + code);
                        }
                        answer = ParseJson(body);
                    }
                    catch (OperationCanceledException) when (pollCts.IsCancellationRequested)
                    {
                        continue; // a new channel set
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("PubnubApi: subscribe failed: " + ex.Message);
                        if (!failed)
                        {
                            failed = true;
                            connected = false;
                            Announce(PNStatusCategory.PNUnexpectedDisconnectCategory, true);
                        }

                        await WaitAsync(LinearDelay, pollCts.Token); // a new channel set retries at once
                        continue;
                    }
                }

                if (!connected)
                {
                    connected = true;
                    failed = false;
                    Announce(everConnected ? PNStatusCategory.PNReconnectedCategory : PNStatusCategory.PNConnectedCategory, false);
                    everConnected = true;
                }

                // The server's latest timetoken, even when lower (the server started again).
                _timetoken = Value<long>(answer, "Timetoken", requested);

                if (requested == 0)
                {
                    // That poll only fetched the latest timetoken. While the server has published
                    // nothing yet it answers 0, and a poll with 0 does not wait, so wait here.
                    if (_timetoken == 0)
                    {
                        await WaitAsync(EmptyServerDelay, pollCts.Token);
                    }
                    continue;
                }

                var messages = Field(answer, "Messages") as JArray;
                if (messages == null)
                {
                    continue;
                }
                foreach (var item in messages.OfType<JObject>())
                {
                    long timetoken = Value<long>(item, "Timetoken", 0);
                    if (timetoken != 0 && timetoken <= requested)
                    {
                        continue; // delivered already
                    }

                    var result = new PNMessageResult<object>
                    {
                        Message = Field(item, "Message") ?? JValue.CreateNull()
                    };
                    foreach (var listener in Listeners())
                    {
                        try
                        {
                            listener.Message(this, result);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("PubnubApi: a message listener threw: " + ex);
                        }
                    }
                }
            }
        }

        private void Announce(PNStatusCategory category, bool error)
        {
            var status = new PNStatus
            {
                Category = category,
                Error = error
            };
            foreach (var listener in Listeners())
            {
                try
                {
                    listener.Status(this, status);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("PubnubApi: a status listener threw: " + ex);
                }
            }
        }

        private SubscribeCallback[] Listeners()
        {
            lock (_listeners)
            {
                return _listeners.ToArray();
            }
        }

        private static async Task WaitAsync(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        // ---- one-off requests (push channels) ----

        /// <summary>
        /// Sends the request on the thread pool and hands callback the result read from the answer
        /// (a null read means the server said no), or an error status.
        /// </summary>
        internal void Request<T>(HttpMethod method, string url, PNCallback<T> callback, Func<string, T> read) where T : class
        {
            Task.Run(async () =>
            {
                T result = null;
                var status = new PNStatus();
                using (var timeout = new CancellationTokenSource())
                {
                    timeout.CancelAfter(RequestTimeout);
                    try
                    {
                        var (code, body) = await SendAsync(method, url, timeout.Token);
                        if (code >= 200 && code <= 299)
                        {
                            result = read(body);
                        }
                        status.Error = result == null;
                        status.Category = result == null ? PNStatusCategory.PNBadRequestCategory : PNStatusCategory.PNAcknowledgmentCategory;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("PubnubApi: " + method + " " + url + " failed: " + ex.Message);
                        result = null;
                        status.Error = true;
                        status.Category = PNStatusCategory.PNNetworkIssuesCategory;
                    }
                }
                Respond(callback, result, status);
            });
        }

        /// <summary>A request that cannot be made (no device id or no channels): an error status, on the thread pool.</summary>
        internal void Refuse<T>(PNCallback<T> callback) where T : class
        {
            Task.Run(() => Respond(callback, null, new PNStatus { Error = true, Category = PNStatusCategory.PNBadRequestCategory }));
        }

        private static void Respond<T>(PNCallback<T> callback, T result, PNStatus status)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback.OnResponse(result, status);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PubnubApi: a callback threw: " + ex);
            }
        }

        // ---- the wire ----

        private async Task<(int Code, string Body)> SendAsync(HttpMethod method, string url, CancellationToken token)
        {
            using (var request = new HttpRequestMessage(method, new Uri(_baseAddress, url)))
            {
                if (method == HttpMethod.Post)
                {
                    request.Content = new StringContent("");
                }
                using (var response = await Http.SendAsync(request, token))
                {
                    var body = await response.Content.ReadAsStringAsync(token);
                    if (_config.LogVerbosity == PNLogVerbosity.BODY)
                    {
                        Trace.WriteLine("PubnubApi: " + method + " " + request.RequestUri + " -> " + (int)response.StatusCode + " " + body);
                    }
                    return ((int)response.StatusCode, body);
                }
            }
        }

        internal static string ChannelList(IEnumerable<string> channels)
        {
            return string.Join(",", channels.Select(Uri.EscapeDataString));
        }

        /// <summary>Reads JSON as written: date-like strings stay strings, so ToString() gives them back unchanged.</summary>
        internal static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text ?? "")) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        /// <summary>An answer "false" (the server said no).</summary>
        internal static bool IsFalse(string body)
        {
            return string.Equals((body ?? "").Trim(), "false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A property of a JSON object, whatever the case of its name (the server may write camelCase).</summary>
        private static JToken Field(JToken token, string name)
        {
            return (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static T Value<T>(JToken token, string name, T fallback)
        {
            var field = Field(token, name);
            if (field == null || field.Type == JTokenType.Null)
            {
                return fallback;
            }
            try
            {
                return field.Value<T>();
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}

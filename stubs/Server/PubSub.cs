// Replacement of the Ixdavo back end (a stand-in for the real server).
// The PubNub replacement: channels with increasing timetokens, a long-poll subscribe and the push
// channels provisioned for each device. The PubNub stand-in in stubs/ talks to these routes.
using System.Text.Json;

namespace Ixdavo.Server;

public class PubSub
{
    readonly object _gate = new();
    readonly List<PubMessage> _messages = new();
    readonly Dictionary<string, SortedSet<string>> _push = new();
    long _last = DateTime.UtcNow.Ticks / 10000; // above 0 ("from now") and rising across restarts
    TaskCompletionSource _signal = NewSignal();

    static TaskCompletionSource NewSignal() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    public TimeSpan PollTimeout { get; set; } = TimeSpan.FromSeconds(20);

    public long Publish(string channel, JsonElement message)
    {
        TaskCompletionSource done;
        long timetoken;
        lock (_gate)
        {
            timetoken = ++_last;
            _messages.Add(new PubMessage(channel, message.Clone(), timetoken));
            done = _signal;
            _signal = NewSignal();
        }
        done.TrySetResult();
        return timetoken;
    }

    public long Publish(string channel, object message) =>
        Publish(channel, JsonSerializer.SerializeToElement(message, Api.Json));

    /// <summary>
    /// Waits until a message newer than timetoken is on one of the channels, or the timeout has
    /// passed. Timetoken 0 means "from now": the latest timetoken comes back at once.
    /// </summary>
    public async Task<object> Subscribe(string[] channels, long timetoken, CancellationToken cancel)
    {
        var wanted = new HashSet<string>(channels);
        var deadline = DateTime.UtcNow + PollTimeout;
        while (true)
        {
            Task signal;
            lock (_gate)
            {
                var found = timetoken == 0
                    ? new List<PubMessage>()
                    : _messages.Where(m => m.Timetoken > timetoken && wanted.Contains(m.Channel)).ToList();
                var left = deadline - DateTime.UtcNow;
                if (timetoken == 0 || found.Count > 0 || left <= TimeSpan.Zero || cancel.IsCancellationRequested)
                    return new
                    {
                        Timetoken = _last,
                        Messages = found.Select(m => new { m.Channel, m.Message, m.Timetoken }).ToList(),
                    };
                signal = _signal.Task;
            }
            var left2 = deadline - DateTime.UtcNow;
            if (left2 > TimeSpan.Zero)
            {
                try { await Task.WhenAny(signal, Task.Delay(left2, cancel)); }
                catch (OperationCanceledException) { }
            }
        }
    }

    public List<string> PushChannels(string deviceId)
    {
        lock (_gate)
            return _push.TryGetValue(deviceId, out var set) ? set.ToList() : new List<string>();
    }

    public void ChangePush(string deviceId, IEnumerable<string> channels, bool add)
    {
        lock (_gate)
        {
            if (!_push.TryGetValue(deviceId, out var set))
                _push[deviceId] = set = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var c in channels)
                if (add) set.Add(c); else set.Remove(c);
        }
    }
}

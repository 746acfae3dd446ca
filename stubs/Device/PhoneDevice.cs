// Stand-in: what the phone (stubs/Phone) shares with the device and platform stand-ins: its one
// main thread, its position, battery and camera, the dialogs it shows and what the device did.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdavo.Stubs
{
    /// <summary>A dialog on the phone's screen; the phone answers it with ok, cancel or answer.</summary>
    public class PhoneDialog
    {
        public string Kind { get; set; } // Alert, Confirm, Prompt
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        /// <summary>For a Prompt: the hint shown in its empty text box.</summary>
        public string Placeholder { get; set; }
        public TaskCompletionSource<(bool Ok, string Text)> Answer { get; } =
            new TaskCompletionSource<(bool Ok, string Text)>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    /// <summary>The phone's one main thread: work posted here runs when the phone pumps it.</summary>
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        public static readonly MainThread Current = new MainThread();
        public int ThreadId { get; set; } = -1;

        public bool IsMainThread => Thread.CurrentThread.ManagedThreadId == ThreadId;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state);
            else
            {
                var done = new ManualResetEventSlim();
                _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs queued work until nothing has arrived for <paramref name="quietMs"/>.</summary>
        public void RunUntilIdle(int quietMs = 300, int maxMs = 15000)
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
            var until = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < until && _queue.TryTake(out var action, quietMs))
            {
                try { action(); }
                catch (Exception ex) { PhoneDevice.Report("error: " + ex); }
            }
        }
    }

    public static class PhoneDevice
    {
        public static string DataDir { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }
        /// <summary>Raised on the main thread when the phone's `location` command moves it.</summary>
        public static event Action<double, double> PositionChanged;
        public static void MoveTo(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            PositionChanged?.Invoke(latitude, longitude);
        }

        public static int BatteryPercent { get; set; } = 100;
        public static bool Charging { get; set; }
        public static event Action BatteryChanged;
        public static void SetBattery(int percent, bool charging)
        {
            BatteryPercent = percent;
            Charging = charging;
            BatteryChanged?.Invoke();
        }

        /// <summary>The file the camera returns next (the phone's `photo PATH`).</summary>
        public static string NextPhotoPath { get; set; }

        public static readonly List<PhoneDialog> Dialogs = new List<PhoneDialog>();
        public static Task<(bool Ok, string Text)> ShowDialog(PhoneDialog dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            dialog.Answer.Task.ContinueWith(_ => { lock (Dialogs) Dialogs.Remove(dialog); });
            return dialog.Answer.Task;
        }

        /// <summary>What the device did (dialled, opened maps, took a photo, logged an error).</summary>
        public static readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
        public static void Report(string text) => Events.Enqueue(text);
    }
}

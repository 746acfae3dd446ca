/*
 * Starts a fresh server and a phone process, runs a short menu script and checks what the phone
 * printed before and after it. While the phone runs, a background task posts a push message to the
 * everyone channel once a second, so one arrives however long startup takes. The task is cancelled
 * and awaited after the phone quits, before the HTTP client it uses is disposed. Afterwards the
 * test reads the push token the phone saved and asks the server which channels that token is
 * registered on.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Ixdavo.Tests.Support;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>J1: the phone starts the app up to the welcome page, with its channels, push token and PubNub.</summary>
    public class StartTests
    {
        [Fact]
        public void PhoneStartsTheAppAtTheWelcomePage()
        {
            using var server = new ServerProcess();
            using var http = new HttpClient { BaseAddress = new System.Uri(server.Address) };
            var data = Build.TempDir();
            using var done = new CancellationTokenSource();
            // PubNub: a message on the everyone channel, published until the phone has quit, reaches the shade.
            var publisher = Task.Run(async () =>
            {
                // The flag is checked only between posts, and the delay takes no token, so the
                // loop may finish one more post and delay after Cancel.
                while (!done.IsCancellationRequested)
                {
                    await http.PostAsync("pubnub/publish/appUsers", new StringContent(
                        "{\"pn_gcm\":{\"data\":{\"title\":\"Ixdavo\",\"msg\":\"Hello\"}}}", Encoding.UTF8, "application/json"));
                    await Task.Delay(1000);
                }
            });

            var transcript = PhoneProcess.Run(server, data, "menu", "back", "wait", "wait");
            done.Cancel();
            publisher.Wait();

            // Everything before the echo of the first command is startup output; if the echo is
            // missing, IndexOf gives -1 and Substring throws.
            var start = transcript.Substring(0, transcript.IndexOf("> menu"));
            Assert.Contains("== Home ==", start);
            Assert.Contains("[Get Current Location]", start);
            Assert.Contains("[device] video 900sizelogo.mp4", start); // 1080 px wide screen
            Assert.Contains("[device] channel ixdavo_notification (Ixdavo Messages)", start);
            Assert.Contains("[device] channel ixdavo_silent (Ixdavo Background)", start);
            Assert.Contains("[device] channel driver_tracking_notification (Ixdavo Driver Alert)", start);
            var menu = PhoneProcess.After(transcript, "menu");
            Assert.Contains("> Place Order", menu);
            Assert.Contains("> Driver Sign In", menu);
            Assert.Contains("== Home ==", PhoneProcess.After(transcript, "back"));
            Assert.Contains("[notification 1] Ixdavo: Hello", transcript);

            // The phone's settings file holds the token it registered, under PushToken.
            var token = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "settings.json"))).RootElement.GetProperty("PushToken").GetString();
            Assert.False(string.IsNullOrEmpty(token));
            Assert.Contains("appUsers", http.GetStringAsync("pubnub/push/" + token).Result);
        }
    }
}

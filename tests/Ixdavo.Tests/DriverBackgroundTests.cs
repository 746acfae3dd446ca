/*
 * End-to-end checks of the driver's background work: location tracking, push messages, the battery
 * settings link and the admin page. J26 and J27 first accept order 5002 for the driver token so
 * that tracking has an order to report on. J26 to J28 then run a scripted phone process against
 * their own server replacement, sign in with SignIn and feed device events such as location,
 * battery, notification and boot lines. Their assertions read the printed screen after a chosen
 * command through PhoneProcess.After, or ask the server which requests it received. J29 instead
 * drives the shared in-process phone, posting navigation onto MainThread and using Line and Tap to
 * find rows by their label, and it pops back to the root so the shared phone ends at its root
 * page.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ixdavo.App.Droid;
using Ixdavo.Stubs;
using Ixdavo.Tests.Support;
using IxriLia.App.Controllers;
using Ninject;
using Xunit;

namespace Ixdavo.Tests
{
    public class DriverBackgroundTests
    {
        /// <summary>
        /// The menu's row 7 opens Driver Sign In, the email goes into field 2 and the password into
        /// field 4, and row 5 signs in; the tests index this array in order.
        /// </summary>
        private static readonly string[] SignIn = { "menu", "tap 7", "type 2 driver@ixdavo.example", "type 4 driver123", "tap 5" };

        /// <summary>
        /// Blocks on Result so the synchronous tests can read the reply; a non-success status makes
        /// GetStringAsync fail, and the test fails with it.
        /// </summary>
        private static string Get(ServerProcess server, string path)
        {
            using var http = new HttpClient();
            return http.GetStringAsync(server.Address + path).Result;
        }

        [Fact]
        public void J26_TrackingSendsPositionsAndAccuracyFollowsBattery()
        {
            using var server = new ServerProcess();
            // Order 5002 becomes the driver's delivery before the phone starts, so the customer's
            // tracking query at the end has a driver position to report.
            Get(server, "api/DriverService/AcceptDeliveryWithMessage?token=driver-token&orderid=5002");
            var run = PhoneProcess.Run(server, null, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4],
                "location 51.53 -0.24", "battery 10", "location 51.531 -0.24", "battery 50 charging", "location 51.532 -0.24");

            // Accuracy follows the last battery line: before any battery line it is 50 m, after
            // battery 10 it is 1000 m, and after battery 50 charging it is 10 m; each check reads
            // the output after the location that follows the change.
            Assert.Contains("[device] location on, accuracy 50 m", PhoneProcess.After(run, "tap 5"));
            Assert.Contains("[device] location on, accuracy 1000 m", PhoneProcess.After(run, "location 51.531 -0.24"));
            Assert.Contains("[device] location on, accuracy 10 m", PhoneProcess.After(run, "location 51.532 -0.24"));
            // The last location sent, 51.532, comes back with four decimals as 51.5320.
            Assert.Contains("Dan is at 51.5320, -0.2400", Get(server, "api/OrderService/OrderTracking?userToken=customer-token&orderId=5002"));
        }

        [Fact]
        public void J27_PushMessageNotifiesAndCarriesItsInstructionsTokenAndBoot()
        {
            using var server = new ServerProcess();
            var data = Build.TempDir();
            Get(server, "api/DriverService/AcceptDeliveryWithMessage?token=driver-token&orderid=5002");
            // Published once the phone's tracking has reached the server, so the driver is subscribed.
            var publisher = Task.Run(async () =>
            {
                using var http = new HttpClient();
                // Polls every 300 ms until the tracking reply shows a driver position, which means
                // the phone's location has reached the server.
                while (!(await http.GetStringAsync(server.Address + "api/OrderService/OrderTracking?userToken=customer-token&orderId=5002")).Contains("Dan is at"))
                    await Task.Delay(300);
                // Each field of the push data is checked below: title and msg form the
                // notification text, page opens My Messages, inviteid 5001 leads to
                // InviteReceived, phonehome leads to PhoneHome, and trackseconds 1 ends tracking
                // before the later location.
                await http.PostAsync(server.Address + "pubnub/publish/driver-token", new StringContent(
                    "{\"pn_gcm\":{\"data\":{\"title\":\"New job\",\"msg\":\"Order 5001 near you\",\"page\":\"messages-0\"," +
                    "\"trackseconds\":\"1\",\"inviteid\":\"5001\",\"phonehome\":\"1\"}}}",
                    Encoding.UTF8, "application/json"));
            });
            // The waits give the publisher time to post while the phone is running; notification 2
            // opens the notification with that number, and token and boot exercise push
            // registration and device start-up.
            var run = PhoneProcess.Run(server, data, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4],
                "location 51.53 -0.24", "wait", "wait", "wait", "location 51.531 -0.24", "notification 2", "token", "boot");
            // The phone run has already ended here; this waits at most one second for the
            // publisher, and whether it finished is not checked.
            publisher.Wait(1000);

            Assert.Contains("[notification 2] New job: Order 5001 near you", run);
            Assert.Contains("[device] location off", PhoneProcess.After(run, "location 51.531 -0.24"));
            Assert.Contains("[android] stop service GeolocationService", PhoneProcess.After(run, "location 51.531 -0.24")); // past TrackUntil the service stops
            Assert.Contains("== My Messages ==", PhoneProcess.After(run, "notification 2"));
            Assert.True(server.Received("InviteReceived?token=driver-token&inviteid=5001"));
            Assert.True(server.Received("PhoneHome?token=driver-token"));
            // The push token is read from the phone's settings.json in the data directory, as fcm-
            // followed by hex digits, and must have been registered on the appUsers, driver-token
            // and drivers channels.
            var pushToken = System.Text.RegularExpressions.Regex.Match(System.IO.File.ReadAllText(System.IO.Path.Combine(data, "settings.json")), "fcm-[0-9a-f]+").Value;
            Assert.True(server.Received($"/pubnub/push/{pushToken}/add?channels=appUsers,driver-token,drivers"));
            Assert.Contains("[android] start service PubNubService", PhoneProcess.After(run, "boot"));
        }

        [Fact]
        public void J28_HelpPageOpensBatterySettings()
        {
            using var server = new ServerProcess();
            // The js command calls the callback the page registered under that name, as the page's
            // own JavaScript would.
            var run = PhoneProcess.Run(server, null, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4], "back", "js OpenBatteryOptimisationSettings");

            Assert.Contains("IsIgnoringBatteryOptimisations=False", PhoneProcess.After(run, "back"));
            Assert.Contains("[device] open android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", PhoneProcess.After(run, "js OpenBatteryOptimisationSettings"));
        }

        [Fact]
        public void J29_AdminPageBehindItsCheck()
        {
            // The Admin item shows only for the admin token, and no key is made: the test begins
            // behind that check and opens the page as the item's command does.
            var phone = InProcessPhone.Phone;
            // The menu for this token has no Admin item, so back closes the menu before the page
            // is pushed directly.
            Assert.DoesNotContain("Admin", phone.Run("menu"));
            phone.Run("back");
            // The push is posted to the app's main thread; Settle then returns the screen that
            // results.
            MainThread.Current.Post(() => MainActivity.Container.Get<INavigationController>().PushNavigationPage(PageName.Admin, true));
            var admin = phone.Settle();
            Assert.Contains("== Admin ==", admin);
            // The Track Until value is on the row below its label, hence the offset of 1.
            var trackUntil = Line(admin, "Track Until:", 1);

            var tracking = Tap(phone, admin, "[Track 60 seconds]");
            Assert.NotEqual(trackUntil, Line(tracking, "Track Until:", 1));
            Assert.Contains("[android] start service GeolocationService", tracking);
            // Trackuntil Now must move the value again, away from the one the 60-second button
            // set.
            Assert.NotEqual(Line(tracking, "Track Until:", 1), Line(Tap(phone, tracking, "[Trackuntil Now]"), "Track Until:", 1));
            Assert.DoesNotContain("WebException", Tap(phone, admin, "[Send Test Location]")); // an unknown token: the body says false
            Assert.True(InProcessPhone.Server.Received("POST /Services/Mobile.asmx/SetLocationAndBattery"));
            var url = Tap(phone, admin, "[Change Url]");
            Assert.Contains("(web https://tracking.example/User/Tracking", url);
            Assert.Contains("[https://tracking.example/User/Tracking", url);
            // Back pops Delivery Details, so the earlier url screen is current again and its row
            // numbers still apply to the next tap.
            Assert.Contains("== Delivery Details ==", Tap(phone, url, "[Add Page to Stack]"));
            phone.Run("back");
            Assert.Contains("DeliverBy", Tap(phone, url, "[Add Invite Page to Stack]"));
            // The in-process phone is shared, so it is returned to its root page for whatever runs
            // next.
            MainThread.Current.Post(() => MainActivity.Container.Get<INavigationController>().PopToRootAsync(false));
            phone.Settle();
        }

        /// <summary>The text of the line <paramref name="after"/> lines below the one holding <paramref name="text"/>.</summary>
        private static string Line(string screen, string text, int after = 0)
        {
            // Splits the screen on newlines and looks for the first line that contains the text,
            // then steps down by after; when no line matches, FindIndex gives -1, so after 0
            // throws IndexOutOfRangeException and after 1 returns the first line.
            var lines = screen.Split('\n');
            return lines[System.Array.FindIndex(lines, l => l.Contains(text)) + after];
        }

        /// <summary>
        /// Taps a row by its label: the row "12. [Track 60 seconds]" splits on '.' into "12", which
        /// becomes the command "tap 12".
        /// </summary>
        private static string Tap(Ixdavo.Phone.PhoneSession phone, string screen, string text) =>
            phone.Run("tap " + Line(screen, text).Split('.')[0].Trim());
    }
}

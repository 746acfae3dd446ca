/*
 * Runs end-to-end tests that drive a phone client process against one ServerProcess instance,
 * which xUnit creates once and shares across every test in the class. Each test hands the phone a
 * script of commands such as type, tap, ok, location, menu and back, then cuts the resulting
 * transcript at a chosen command and checks it for alerts, page headings and notifications. Some
 * tests also look at the server's record of requests it received, or at the settings file the
 * phone writes into a temporary data directory.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Ixdavo.Tests.Support;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>J2-J8 on the phone: shops near a postcode or the device, the welcome menu, sign in,
    /// register, forgotten password and sign out.</summary>
    public class WelcomeAndAccountTests : IClassFixture<ServerProcess>
    {
        /// <summary>
        /// The shared server fixture, injected through the constructor and used by every phone run
        /// in this class.
        /// </summary>
        private readonly ServerProcess _server;

        public WelcomeAndAccountTests(ServerProcess server) => _server = server;

        [Fact]
        public void J2_ShopsNearAPostcode()
        {
            // Three searches in order: only "N" typed, then a postcode the server does not serve,
            // then a served one; the index given to After picks which "tap 9" each assertion
            // reads.
            var t = PhoneProcess.Run(_server, null,
                "type 8 N", "tap 9", "ok", "type 8 ZZ1 1ZZ", "tap 9", "type 8 nw10 4ab", "tap 9");

            Assert.Contains("[Alert] Please enter your postcode.", PhoneProcess.After(t, "tap 9", 1));
            Assert.Contains("Sorry, we don't deliver to ZZ1 1ZZ yet.", PhoneProcess.After(t, "tap 9", 2));
            // Only the nearest shop may appear for nw10 4ab: Harlesden Fresh must be listed and
            // Kensal Grocers must not.
            var found = PhoneProcess.After(t, "tap 9", 3);
            Assert.Contains("Harlesden Fresh", found);
            Assert.DoesNotContain("Kensal Grocers", found);
        }

        [Fact]
        public void J3_ShopsNearTheDevice()
        {
            var t = PhoneProcess.Run(_server, null,
                "location 51.5288 -0.2417", "tap 6", "tap 4", "tap 2");

            // Setting the location alone brings up the apology; the device search only succeeds
            // after "tap 6", and that list includes both shops.
            Assert.Contains("Sorry, unable to get your location.", PhoneProcess.After(t, "location 51.5288 -0.2417"));
            var device = PhoneProcess.After(t, "tap 6");
            Assert.Contains("Current location", device);
            Assert.Contains("Harlesden Fresh", device);
            Assert.Contains("Kensal Grocers", device);
            // The map opened by "tap 4" must be centred on the device coordinates and show a
            // single pin.
            Assert.Contains("(map 51.5288,-0.2417, 1 pins)", PhoneProcess.After(t, "tap 4"));
            var mapCentre = PhoneProcess.After(t, "tap 2");
            Assert.Contains("Current Location", mapCentre);
            Assert.Contains("Kensal Grocers", mapCentre);

            // A device whose culture writes a decimal comma (de-DE): the server still gets 51.53, not 51,53.
            System.Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
            // The variable is cleared in finally, so the German culture stays out of later runs
            // even when this run throws.
            try { PhoneProcess.Run(_server, null, "location 51.53 -0.22", "tap 6", "tap 4"); }
            finally { System.Environment.SetEnvironmentVariable("LC_ALL", null); }
            // Both queries must carry a decimal point; with the de-DE culture a comma-formatted
            // number would give a different query string and fail these checks.
            Assert.True(_server.Received("ShopSearchPosition?latitude=51.53&longitude=-0.22"));
            Assert.True(_server.Received("AreaPins?latitude=51.53&longitude=-0.22&radiuskm=0.804672"));
        }

        [Fact]
        public void J4_SideMenuItemsReachTheirPages()
        {
            // The script returns with "back" after most of the pages it opens, and the assertions
            // below expect the heading each numbered tap reaches.
            var t = PhoneProcess.Run(_server, null,
                "tap 1", "tap 2", "menu", "tap 3", "back", "tap 4", "back", "tap 5", "back", "tap 6", "back", "tap 7");

            var menu = PhoneProcess.After(t, "tap 1");
            Assert.Contains("== Order ==", menu);
            // A visitor who has not signed in must not see an Admin entry.
            Assert.DoesNotContain("Admin", menu);
            Assert.Contains("== Home ==", PhoneProcess.After(t, "tap 2"));
            Assert.Contains("== Sign In ==", PhoneProcess.After(t, "tap 3"));
            Assert.Contains("== My Messages ==", PhoneProcess.After(t, "tap 4"));
            Assert.Contains("== Sign In ==", PhoneProcess.After(t, "tap 5"));
            Assert.Contains("== Register ==", PhoneProcess.After(t, "tap 6"));
            Assert.Contains("== Sign In ==", PhoneProcess.After(t, "tap 7"));
        }

        [Fact]
        public void J5_SignIn()
        {
            // A temporary data directory is passed so that the second run below starts from the
            // state this run saved.
            var data = Build.TempDir();
            // The script submits empty fields, then a wrong password, then the right one; the "ok"
            // after each failed submit dismisses its alert.
            var t = PhoneProcess.Run(_server, data,
                "menu", "tap 3", "tap 5", "ok", "type 2 customer@ixdavo.example", "type 4 wrong", "tap 5", "ok",
                "type 4 customer123", "tap 5", "back");

            Assert.Contains("[Alert] Please enter your email and password.", PhoneProcess.After(t, "tap 5", 1));
            Assert.Contains("[Alert] Incorrect email or password.", PhoneProcess.After(t, "tap 5", 2));
            Assert.Contains("== Order Tracking ==", PhoneProcess.After(t, "tap 5", 3)); // the menu's Order Tracking signed in first
            Assert.Contains("> Sign Out", PhoneProcess.After(t, "back")); // the menu, refreshed when the welcome page appears

            // The token is kept, and the device's push channels now hold the user's channel.
            Assert.Contains("Sign Out", PhoneProcess.After(PhoneProcess.Run(_server, data, "menu"), "menu"));
            // The push token is read from settings.json and sent to the server's pubnub/push
            // endpoint, whose answer must include the customer's channel.
            var pushToken = JsonDocument.Parse(File.ReadAllText(Path.Combine(data, "settings.json")))
                .RootElement.GetProperty("PushToken").GetString();
            using var http = new HttpClient();
            Assert.Contains("customer-token", http.GetStringAsync(_server.Address + "pubnub/push/" + pushToken).Result);
        }

        [Fact]
        public void J6_RegisterAsCustomerAndAsDriver()
        {
            // A customer sign-up must raise a welcome notification that uses the entered name and
            // leave the menu showing Sign Out.
            var customer = PhoneProcess.Run(_server, null,
                "menu", "tap 6", "type 3 ann@ixdavo.example", "type 5 pass1", "type 6 pass1", "type 8 Ann", "tap 15", "menu");
            Assert.Contains("[notification 1] Welcome to Ixdavo: Hello Ann", customer);
            Assert.Contains("Sign Out", PhoneProcess.After(customer, "menu", 2));

            // The driver script fails twice before it succeeds: first with the repeat password
            // empty, then with an email already registered, then it passes with a new email.
            var driver = PhoneProcess.Run(_server, null,
                "menu", "tap 7", "tap 6", "type 3 driver@ixdavo.example", "type 5 pass1", "tap 17", "ok", "type 6 pass1", "tap 17", "ok",
                "type 3 dan@ixdavo.example", "tap 17");
            Assert.Contains("{picker: Yes}", PhoneProcess.After(driver, "tap 6"));
            Assert.Contains("[Alert] The two passwords are not the same.", PhoneProcess.After(driver, "tap 17", 1)); // repeat password left empty
            Assert.Contains("[Alert] The email driver@ixdavo.example is already registered.", PhoneProcess.After(driver, "tap 17", 2));
            Assert.Contains("== Driver ==", PhoneProcess.After(driver, "tap 17", 3));
            Assert.Contains("your driver account is ready", driver);
        }

        [Fact]
        public void J7_ForgottenPassword()
        {
            // The reset is tried with no email, then with a known email, then with an unknown one,
            // and the assertions follow that order.
            var t = PhoneProcess.Run(_server, null,
                "menu", "tap 5", "tap 7", "ok", "type 2 customer@ixdavo.example", "tap 7", "ok",
                "type 2 nobody@ixdavo.example", "tap 7");

            Assert.Contains("[Alert] Please enter your email address above.", PhoneProcess.After(t, "tap 7", 1));
            Assert.Contains("has been sent to customer@ixdavo.example", PhoneProcess.After(t, "tap 7", 2));
            Assert.Contains("nobody@ixdavo.example is not known", PhoneProcess.After(t, "tap 7", 3));
        }

        [Fact]
        public void J8_SignOutAfterTheConfirm()
        {
            // The first Sign Out is cancelled and must leave the user signed in; the second is
            // confirmed and must bring back Sign In.
            var t = PhoneProcess.Run(_server, null,
                "menu", "tap 5", "type 2 customer@ixdavo.example", "type 4 customer123", "tap 5", "menu", "tap 7", "cancel", "tap 7", "ok");

            Assert.Contains("[Confirm] Sign Out: Are you sure?", PhoneProcess.After(t, "tap 7", 1));
            Assert.Contains("Sign Out", PhoneProcess.After(t, "cancel"));
            var signedOut = PhoneProcess.After(t, "ok");
            Assert.DoesNotContain("Sign Out", signedOut);
            Assert.Contains("Sign In", signedOut);
        }
    }
}

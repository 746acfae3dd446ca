/*
 * Drives the phone against a fresh server in each test, seeding server state through its HTTP
 * endpoints and then checking the printed transcript. SignedIn puts a sign-in script before the
 * given steps and runs them through TrackingMessagesLinksTestsPhone, so a step may be an Action,
 * such as Publish's push post, that runs once the phone has reached it. Call sends a request
 * synchronously and throws on a non-success status. J19 instead uses the shared in-process phone
 * to watch a view model directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Ixdavo.App.Droid;
using Ixdavo.Tests.Support;
using IxriLia.App.ViewModels;
using Ninject;
using Xunit;

namespace Ixdavo.Tests
{
    /// <summary>Order tracking and history, profile, my messages, app link, notification pages
    /// (J14 to J18), each through the phone against the server replacement, and resume (J19).</summary>
    public class TrackingMessagesLinksTests
    {
        /// <summary>Signs the customer in from the welcome menu, then runs the steps.</summary>
        private static string SignedIn(ServerProcess server, string data, params object[] steps) =>
            TrackingMessagesLinksTestsPhone.Run(server, data, new object[] { "menu", "tap 5", "type 2 customer@ixdavo.example",
                "type 4 customer123", "tap 5" }.Concat(steps).ToArray());

        private static string Call(ServerProcess server, HttpMethod method, string path, string json = null)
        {
            using var client = new HttpClient { BaseAddress = new Uri(server.Address) };
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = client.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Returns the post as an Action so it can run in the middle of a script; the payload's
        /// page field carries the value the test passes.
        /// </summary>
        private static Action Publish(ServerProcess server, string page) => () => Call(server, HttpMethod.Post, "pubnub/publish/customer-token",
            "{\"pn_gcm\":{\"data\":{\"title\":\"News\",\"msg\":\"Open it\",\"phonehome\":\"\",\"trackseconds\":\"\",\"accuracy\":\"\",\"page\":\"" + page + "\",\"inviteid\":\"\"}}}");

        [Fact]
        public void J14_TrackingAfterSignInShowsLatestOrderAndHistoryTracksTheChosenOne()
        {
            using var server = new ServerProcess();
            // A driver accepts order 5001 and reports a location before the customer signs in, so
            // that order has a driver position to show.
            Call(server, HttpMethod.Get, "api/DriverService/AcceptDeliveryWithMessage?token=driver-token&orderid=5001");
            Call(server, HttpMethod.Get, "api/DriverService/ReceiveLocation?token=driver-token&latitude=51.53&longitude=-0.24&accuracy=10&heading=0");
            var run = PhoneProcess.Run(server, null, "menu", "tap 3", "type 2 customer@ixdavo.example", "type 4 customer123", "tap 5",
                "tap 5", "tap 3");

            Assert.Contains("== Sign In ==", PhoneProcess.After(run, "tap 3"));
            var latest = PhoneProcess.After(run, "tap 5");
            Assert.Contains("Order 5002 from Kensal Grocers", latest);
            Assert.Contains("Paid. Finding a driver for your order.", latest);
            Assert.Contains("(image progressbar4.png)", latest);
            Assert.Contains("> (image icon_order.png) | Order 5001 | Harlesden Fresh", PhoneProcess.After(run, "tap 5", 2));
            // The second tap 3 opens the order chosen in the history; the first opened sign-in
            // from the menu.
            var chosen = PhoneProcess.After(run, "tap 3", 2);
            Assert.Contains("Order 5001 from Harlesden Fresh", chosen);
            // The reported 51.53 and -0.24 are printed to four decimal places.
            Assert.Contains("Dan is at 51.5300, -0.2400", chosen);

            // A signed-in user with no orders: the history says so.
            var none = PhoneProcess.Run(server, null, "menu", "tap 3", "type 2 driver2@ixdavo.example", "type 4 driver234", "tap 5", "tap 3");
            Assert.Contains("Unable to find any orders.", PhoneProcess.After(none, "tap 3", 2));
        }

        [Fact]
        public void J15_ProfileShowsCreditAndRatingKeepsContactAndExplainsCredit()
        {
            using var server = new ServerProcess();
            var data = Build.TempDir();
            var first = SignedIn(server, data, "menu", "tap 5", "type 2 Cara Smith", "type 4 07700 123456", "tap 12");
            // The third tap 5: the first opens sign-in from the menu, the second submits it, and
            // the third opens the profile from the menu.
            var profile = PhoneProcess.After(first, "tap 5", 3);
            Assert.Contains("£5.00", profile);
            // Splitting on the star image gives one more part than there are stars, so five stars
            // leave six parts.
            Assert.Equal(5, profile.Split("(image star.png)").Length - 1);
            Assert.Contains("[Alert] Ixdavo Credit can be used as payment", PhoneProcess.After(first, "tap 12"));

            // With the same data folder and no sign-in, the name and mobile typed in the first run
            // are shown again.
            var again = PhoneProcess.After(PhoneProcess.Run(server, data, "menu", "tap 5"), "tap 5");
            Assert.Contains("<Name:: Cara Smith>", again);
            Assert.Contains("<Mobile phone:: 07700 123456>", again);
        }

        [Fact]
        public void J16_MessagesOpenMarksReadDeleteHidesAndPullRefreshes()
        {
            using var server = new ServerProcess();
            var onServer = "";
            // The Action runs after the second tap 4, so the server list it reads reflects what
            // the app had done by then.
            var run = SignedIn(server, null, "menu", "tap 4", "tap 1", "tap 4", (Action)(() =>
            {
                onServer = Call(server, HttpMethod.Get, "api/Messages/User/customer-token/List");
                Call(server, HttpMethod.Delete, "api/Messages/User/customer-token/Message/2");
            }), "pull 1");

            Assert.Contains("> (image email_closed.png) | You have £5.00 credit", PhoneProcess.After(run, "tap 4"));
            Assert.Contains("(web data:text/plain;charset=utf-8,You have £5.00 credit", PhoneProcess.After(run, "tap 1"));
            Assert.DoesNotContain("Welcome to Ixdavo", PhoneProcess.After(run, "tap 4", 2));
            // Message 1, deleted in the app, is gone from the server's list, while message 2
            // remains.
            Assert.Contains("\"MessageId\":2,", onServer);
            Assert.DoesNotContain("\"MessageId\":1,", onServer);
            Assert.Contains("\"Status\":2}", onServer);
            // The Action deleted message 2 on the server, so the pull refresh leaves the list
            // empty.
            Assert.Contains("No Messages", PhoneProcess.After(run, "pull 1"));
        }

        [Fact]
        public void J17_AppLinkOpensTheNamedShopOnly()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, null, "link https://www.ixdavo.example/order?shopname=Kensal%20Grocers", "back",
                "link https://www.ixdavo.example/order?shopname=Nowhere", "link https://www.ixdavo.example/order?shopname=Kensal%20Grocers%20%26%20Deli");

            Assert.Contains("Vegetables", PhoneProcess.After(run, "link https://www.ixdavo.example/order?shopname=Kensal%20Grocers"));
            Assert.Contains("== Home ==", PhoneProcess.After(run, "link https://www.ixdavo.example/order?shopname=Nowhere"));
            // %26 decodes to &, which gives a longer name that must not open the shorter name's
            // shop.
            Assert.Contains("== Home ==", PhoneProcess.After(run, "link https://www.ixdavo.example/order?shopname=Kensal%20Grocers%20%26%20Deli")); // not Kensal Grocers
        }

        [Fact]
        public void J18_NotificationPageOpensMessageOnNewIntentAndDriversAtStart()
        {
            using var server = new ServerProcess();
            // Each Publish also sends a "wait", so the transcript's waits come in this order:
            // Action, wait, Action, wait, wait.
            var run = SignedIn(server, null, Publish(server, "messages-2"), "wait", "notification 1", "back", "back",
                Publish(server, "drivers"), "wait", "notification 2", "wait");

            var message = PhoneProcess.After(run, "notification 1");
            Assert.Contains("== My Messages ==", message);
            Assert.Contains("(web data:text/plain;charset=utf-8,You have £5.00 credit", message);
            // The fifth "> wait" is the last one, after the second notification.
            Assert.Contains("[REFRESH]", PhoneProcess.After(run, "wait", 5));
        }

        /// <summary>In process (InProcessPhone): the driver menu's view model hears App.OnResume's message.</summary>
        [Fact]
        public void J19_ResumeMakesTheDriverMenuRecheckItsLocationWarning()
        {
            // Reading Phone starts the shared in-process session on first use.
            var phone = InProcessPhone.Phone;
            var menu = MainActivity.Container.Get<DriverMenuViewModel>();
            var raised = new List<string>();
            // Records each property change the view model raises while the resume command runs.
            menu.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            Assert.DoesNotContain("error", phone.Run("resume"));
            Assert.Contains(nameof(DriverMenuViewModel.LocationWarningVisible), raised);
        }
    }
}

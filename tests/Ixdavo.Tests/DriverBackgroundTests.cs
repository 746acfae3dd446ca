using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Ixdavo.Tests.Support;
using Xunit;

namespace Ixdavo.Tests
{
    public class DriverBackgroundTests
    {
        private static readonly string[] SignIn = { "menu", "tap 7", "type 2 driver@ixdavo.example", "type 4 driver123", "tap 5" };

        private static string Get(ServerProcess server, string path)
        {
            using var http = new HttpClient();
            return http.GetStringAsync(server.Address + path).Result;
        }

        [Fact]
        public void J26_TrackingSendsPositionsAndAccuracyFollowsBattery()
        {
            using var server = new ServerProcess();
            Get(server, "api/DriverService/AcceptDeliveryWithMessage?token=driver-token&orderid=5002");
            var run = PhoneProcess.Run(server, null, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4],
                "location 51.53 -0.24", "battery 10", "location 51.531 -0.24", "battery 50 charging", "location 51.532 -0.24");

            Assert.Contains("[device] location on, accuracy 50 m", PhoneProcess.After(run, "tap 5"));
            Assert.Contains("[device] location on, accuracy 1000 m", PhoneProcess.After(run, "location 51.531 -0.24"));
            Assert.Contains("[device] location on, accuracy 10 m", PhoneProcess.After(run, "location 51.532 -0.24"));
            Assert.Contains("Dan is at 51.5320, -0.2400", Get(server, "api/OrderService/OrderTracking?userToken=customer-token&orderId=5002"));
        }

        [Fact]
        public void J27_PublishedMessageBecomesNotificationAndTracksForItsSeconds()
        {
            using var server = new ServerProcess();
            Get(server, "api/DriverService/AcceptDeliveryWithMessage?token=driver-token&orderid=5002");
            // Published once the phone's tracking has reached the server, so the driver is subscribed.
            var publisher = Task.Run(async () =>
            {
                using var http = new HttpClient();
                while (!(await http.GetStringAsync(server.Address + "api/OrderService/OrderTracking?userToken=customer-token&orderId=5002")).Contains("Dan is at"))
                    await Task.Delay(300);
                await http.PostAsync(server.Address + "pubnub/publish/driver-token", new StringContent(
                    "{\"pn_gcm\":{\"data\":{\"title\":\"New job\",\"msg\":\"Order 5001 near you\",\"page\":\"messages-0\",\"trackseconds\":\"1\"}}}",
                    Encoding.UTF8, "application/json"));
            });
            var run = PhoneProcess.Run(server, null, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4],
                "location 51.53 -0.24", "wait", "wait", "wait", "location 51.531 -0.24");
            publisher.Wait(1000);

            Assert.Contains("[notification 2] New job: Order 5001 near you", run);
            Assert.Contains("[device] location off", PhoneProcess.After(run, "location 51.531 -0.24"));
        }

        [Fact]
        public void J28_HelpPageOpensBatterySettings()
        {
            using var server = new ServerProcess();
            var run = PhoneProcess.Run(server, null, SignIn[0], SignIn[1], SignIn[2], SignIn[3], SignIn[4], "back", "js OpenBatteryOptimisationSettings");

            Assert.Contains("IsIgnoringBatteryOptimisations=False", PhoneProcess.After(run, "back"));
            Assert.Contains("[device] open android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", PhoneProcess.After(run, "js OpenBatteryOptimisationSettings"));
        }
    }
}

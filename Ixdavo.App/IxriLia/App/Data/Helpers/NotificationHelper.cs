/*
 * Static helpers for push notifications and device reporting. Connection settings for a
 * notification hub are kept as static strings, and GetTags builds a tag list from the stored token
 * and channels. InviteReceived and PhoneHome pass data to DriverProvider under
 * AppSettings.PreviousToken. Each server-facing method catches every exception, so callers never
 * see a failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using IxriLia.App.Model.Drivers;
using IxriLia.App.Model.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Battery;
using Plugin.DeviceInfo;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace IxriLia.App.Data.Helpers
{
    public class NotificationHelper
	{
        public static string SenderIdAndGoogleApiProjectNumber = "<google-project-number>";
        public static string AzureNotificationHubEndpoint = @"sb://notification-hub.example/";
        
        // ListenSharedAccessPolicy
        public static string AzureNotificationHubListenAccessSecret = "<listen-access-key>";

		public static string AzureNotificationHubPath = "delivery-hub";



        /// <summary>
        /// Static initializers run in textual order, so this line must stay below the endpoint and
        /// key fields it concatenates. Placed above them, it would read nulls and build a
        /// connection string with empty parts.
        /// </summary>
        public static string AzureNotificationHubSharedConnectionString = "Endpoint=" + AzureNotificationHubEndpoint + ";" + "SharedAccessKeyName=DefaultListenSharedAccessSignature;" + "SharedAccessKey=" + AzureNotificationHubListenAccessSecret;
		public static IEnumerable<string> GetTags()
		{
			var appSettings = new AppSettings();

			var token = appSettings.PreviousToken;

			// The token doubles as a per-device tag, and with no token stored that tag is
			// anonymous. For example, an empty token with RegisterChannels "north,south" gives
			// appUsers, anonymous, north, south.
			var defaultTags = new List<string> {"appUsers", string.IsNullOrEmpty(token) ? "anonymous" : token   };

            // Channels are split on commas without trimming or removing duplicates, so "a, b"
            // yields a tag " b" with a leading space.
            if (!string.IsNullOrEmpty(appSettings.RegisterChannels))
                    defaultTags.AddRange(appSettings.RegisterChannels.Split(','));

			return defaultTags;
		}


		// handles invitations from push notification
		public static async void InviteReceived(string invitestring)
		{
			try
			{
                var appSettings = new AppSettings();
                var service = new DriverProvider();

                long inviteid;

                // Invite was a number, so convert and check it
                if (long.TryParse(invitestring, out inviteid))
				{
					// A non-numeric invite string is dropped without any call, and the bool
					// returned by the server call is not examined.
					await service.InviteReceived(appSettings.PreviousToken, inviteid);
                    
				}

			}
			catch (Exception)
			{
			}

		}

        public static async Task PhoneHome(string appVersion, string serial, IGeolocator geolocator)
        {
            try
            {
                var driverService = new DriverProvider();
                var appSettings = new AppSettings();

                // Only a Granted status for LocationAlways sets IsGeolocationAlwaysEnabled; any
                // other status reports false.
                var hasLocationPermission = (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationAlways)) == PermissionStatus.Granted;

                // A null serial becomes an empty Id. A failed model, version or battery read
                // becomes "Error" or -1 rather than aborting the report.
                var info = new DeviceInfo
                                  {
                                      Platform = Device.RuntimePlatform,
                                      Version = GetDeviceVersion(),
                                      Model = GetDeviceModel(),
                                      AppVersion = appVersion,
                                      Id = serial ?? "",
                                      IsGeolocationAvailable = geolocator.IsGeolocationAvailable,
                                      IsGeolocationEnabled = geolocator.IsGeolocationEnabled,
                                      IsGeolocationAlwaysEnabled = hasLocationPermission,
                                      IsListening = geolocator.IsListening,
                                      RemainingChargePercent = CurrentRemainingChargePercent,
                                      PushToken = appSettings.PushToken
                                  };

                // The same string is stored locally and then sent, with the runtime platform
                // passed where the provider expects a device id.
                appSettings.DeviceInfo = info.ToString();

                await driverService.PhoneHome(appSettings.PreviousToken, Device.RuntimePlatform, info.ToString());
            }
            catch (Exception)
            {
                // Do nothing so app still starts
            }

        }

        private static int CurrentRemainingChargePercent
        {
            get
            {
                try
                {
                    return CrossBattery.Current.RemainingChargePercent;
                }
                catch (Exception )
                {
                    return -1;
                }
            }
        }

        private static string GetDeviceModel()
        {
           try
            {
                return CrossDeviceInfo.Current.Model;
            }
            catch (Exception )
            {
                return "Error";
            }
        }

        private static string GetDeviceVersion()
        {
            try
            {
                return CrossDeviceInfo.Current.Version;
            }
            catch (Exception)
            {
                return "Error";
            }
        }

	}
}

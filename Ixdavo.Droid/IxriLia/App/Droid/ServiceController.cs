using Android.Content;
using Android.OS;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Ixdavo.App.Droid;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Droid.Services;
using IxriLia.App.Interfaces;
using Plugin.Geolocator;

namespace IxriLia.App.Droid
{
    internal class ServiceController : IServiceController
    {
        private readonly Context _context;

        public ServiceController(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Subscription, push registration and the phone-home call run on a thread-pool task, and
        /// this method returns before they finish.
        /// </summary>
        public void Register()
        {
            try
            {
                Task.Run(async () =>
                {
                    //subscribe to pubnub to receive jobs
                    PubNubService.SubscribePubNubSocket();
                    // Uses the static PubNubService.Pubnub, so InitialisePubnub must already have
                    // run.
                    PubNubService.SendFirebaseRegistrationToPubNubServer();
                    //register app with server (phone home)
                    await NotificationHelper.PhoneHome(MainActivity.VersionName, Build.Serial, CrossGeolocator.Current);
                });
            }
            catch(Exception) // Can still get PubNub service registration failures due to external factors
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        public void Geolocation(bool active)
        {
            var locationServiceIntent = new Intent(_context, typeof(GeolocationService));

            if (active)
            {
                // From Android 8.0 a background app must use StartForegroundService, and the
                // service then has to call StartForeground within a few seconds.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    _context.StartForegroundService(locationServiceIntent);
                }
                else
                {
                    _context.StartService(locationServiceIntent);
                }
            }
            else
            {
                // Stops by the same component, so a service that is not running is left
                // unaffected.
                _context.StopService(locationServiceIntent);
            }
        }
    }
}

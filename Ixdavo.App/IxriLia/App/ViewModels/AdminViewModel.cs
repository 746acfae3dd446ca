/*
 * A diagnostics view model that shows geolocation and tracking settings as display strings and
 * offers commands to extend or end the tracking window, send a location, push pages and broadcast
 * a message. The tracking commands write `_settings.TrackUntil` and then raise change
 * notifications for `TrackUntil` and `IsListening`, so bound views re-read them. Each command
 * property builds a new `Command` on every read, and no state is kept between calls.
 */
using System;
using System.Windows.Input;
using Ixdavo.App.Data.Services.GeoLocation;
using Plugin.Geolocator;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Pages;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class AdminViewModel : BaseViewModel
    {
        private readonly IAppSettings _settings;
	    private readonly IServiceController _serviceController;
	    private readonly ILocationSender _locationSender;
        private readonly IIxdavoGeolocator _geoLocator;
	    private readonly IInvitePageViewModel _inviteViewModel;
	    private readonly INavigationController _navigationController;

	    /// <summary>
	    /// The "G" format gives the general date with long time, and the layout depends on the
	    /// current culture.
	    /// </summary>
	    public string TrackUntil => _settings.TrackUntil.ToString("G");
        public string DesiredAccuracy => _geoLocator.DesiredAccuracy.ToString();
	    /// <summary>
	    /// Joins five settings with commas in a fixed order: Android, iOS and Windows Phone
	    /// accuracy, then the minimum battery level, then accuracy on charge.
	    /// </summary>
	    public string AccuracySettings => $"{_settings.AndroidAccuracy},{_settings.IosAccuracy}," +
                                          $"{_settings.WindowsPhoneAccuracy}," +
                                          $"{_settings.MinimumBatteryLevelForThisAccuracy},{_settings.AccuracyOnCharge}";
	    /// <summary>
	    /// These three flags are read live from the geolocator on each access, so they update only
	    /// when a change notification for them is raised.
	    /// </summary>
	    public string IsGeoLocationAvailable => _geoLocator.IsGeolocationAvailable ? "Yes" : "No";
        public string IsGeoLocationEnabled => _geoLocator.IsGeolocationEnabled ? "Yes" : "No";
        public string IsListening => _geoLocator.IsListening ? "Yes" : "No";
        public string Log => _settings.Log;
        public AdminViewModel(IAppSettings settings, IServiceController serviceController, ILocationSender locationSender, 
            INavigationController navigationController, IIxdavoGeolocator geolocator, IInvitePageViewModel inviteViewModel)
        {
            _settings = settings;
            _serviceController = serviceController;
            _locationSender = locationSender;
            _geoLocator = geolocator;
            _inviteViewModel = inviteViewModel;
            _navigationController = navigationController;
        }

        public ICommand TrackCommand { get { return new Command(() =>
        {
            // Extends the tracking window to at least 60 seconds from now but never shortens it.
            // For example, at 12:00:00 a `TrackUntil` of 12:05 is kept, while 11:59 becomes
            // 12:01:00. `DateTime.Now` is read once for the comparison and again for the
            // assignment.
            var seconds = 60;
            _settings.TrackUntil = DateTime.Now.AddSeconds(seconds).Ticks < _settings.TrackUntil.Ticks
                ? _settings.TrackUntil
                : DateTime.Now.AddSeconds(seconds);
            NotifyProperty(nameof(TrackUntil));
            NotifyProperty(nameof(IsListening));
            // Geolocation is started through the service controller only after the new end time
            // has been stored.
            _serviceController.Geolocation(true);
        }); } }

        public ICommand ResetTrackCommand { get { return new Command(() =>
        {
            // Ends the window by setting it to now. It raises the same notifications as
            // `TrackCommand` but makes no call to the service controller.
            _settings.TrackUntil = DateTime.Now;
            NotifyProperty(nameof(TrackUntil));
            NotifyProperty(nameof(IsListening));
        }); } }

        public ICommand SendLocationCommand { get { return new Command(() =>
        {
            // The label is the current minute and second separated by a space, with no padding,
            // for example "7 42". All the numeric arguments are zero and the flag is false.
            _locationSender.SendLocationSync(DateTime.Now.Minute + " " + DateTime.Now.Second, 0, 0, 0, 0, 0, false);
        }); } }

	    public ICommand AddPageToStackCommand { get
		{
			return new Command(() =>	
			{
				_navigationController.PushNavigationPage(PageName.OrderDetailsPage, true);
			});
		}
	    }

	    public ICommand AddInvitePageToStackCommand
	    {
		    get
		    {
			    return new Command(() =>
			    {
				    // Fills the shared invite view model with placeholder values before the page
				    // is pushed, so that the page built by `InvitePageFactory` shows them when it
				    // binds.
				    _inviteViewModel.OrderId = 0;
				    _inviteViewModel.DeliverBy = "Deliver by";
				    _inviteViewModel.Distance = "Distance";
				    _inviteViewModel.Label = "Label";
				    _inviteViewModel.DeliverBy = "DeliverBy";
				    _inviteViewModel.Direction = "Direction";
				    _inviteViewModel.Pay = "Pay";
				    _inviteViewModel.Notes = "Notes";
				    _inviteViewModel.Latitude = 0;
				    _inviteViewModel.Longitude = 0;
				    _inviteViewModel.ShopLatitude = 0;
				    _inviteViewModel.ShopLongitude = 0;
				    _inviteViewModel.MapIsVisible = true;
				    _navigationController.PushNavigationPage(new InvitePageFactory().GetDefault(), true);
			    });
		    }
	    }

	    public ICommand StopMonitoringGeofences
	    {
		    get
		    {
			    return new Command(
				    () =>
				    {
				    });
		    }
	    }

        public ICommand SendMessageCommand
        {
            get
            {
                // Broadcasts `MessageReceived` with the text "Test` and this view model as sender.
                return new Command(() =>
                    MessagingHelper.Send(this, MessagingHelper.Message.MessageReceived, "Test"));
            }
        }
    }
}

/*
 * Drives a welcome screen that finds the user's location, centres a map on it, searches near that
 * position and shows area pins on the map. The constructor wires tap handlers and starts
 * GetLocation, which asks for location permission, applies the last known fix first and then a
 * fresh fix, and passes each accepted fix to FoundLocation. Map region changes are debounced:
 * LocationMap_OnPropertyChanged waits a second and loads pins only if neither the region nor its
 * random token has changed. GetAreaPins replaces the pins only when a hash of the fetched
 * coordinates differs from a hash of the shown ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ixdavo.App.Data.Services.GeoLocation;
using static OrderService.TrackingResult;
using TK.CustomMap;
using IxriLia.App.Controllers;
using IxriLia.App.Model.Orders;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Helpers;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace IxriLia.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomePage
	{
		private readonly IIxdavoGeolocator _geolocator;
		private readonly IOrderProvider _orderProvider;
		private WelcomeViewModel _welcomeViewModel;
		/// <summary>
		/// Token of the most recent region change; each delayed handler compares its own token with
		/// this one, so only the last change in a burst loads pins.
		/// </summary>
		private int _latestRegionChange;
		/// <summary>
		/// Last handled region centre and radius in kilometres, used to drop MapRegion
		/// notifications that barely differ from it.
		/// </summary>
		private double _longitude;
		private double _latitude;
		private double _radius;
		private readonly Random _random = new Random();

		public WelcomePage(WelcomeViewModel welcomeViewModel, 
			IIxdavoGeolocator geolocator, INavigationController navigationController, 
			IOrderProvider orderProvider, IAlertController alertController)
		{
			_geolocator = geolocator;
			_orderProvider = orderProvider;
			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();

			BindingContext = welcomeViewModel;
			_welcomeViewModel = welcomeViewModel;

			GC.Collect();

			MenuIcon.GestureRecognizers.Add(GetTapGestureRecogniser((sender, e) =>
			{
				MessagingHelper.Send<object>(this, MessagingHelper.Message.OpenMainSidebar, "");
			}));

			// The handler casts sender to Image, so it expects the tap to come from an Image view;
			// the map is moved only when the toggle has just made it visible.
			LocationSearch.GestureRecognizers.Add(GetTapGestureRecogniser(async (sender, e) =>
			{
				var view = sender as Image;
				view.Scale = 1.3;
				await view.ScaleTo(1,100, Easing.SpringOut);


				_welcomeViewModel.MapIsVisible = ! _welcomeViewModel.MapIsVisible;
				if (_welcomeViewModel.MapIsVisible)
				{
					await Task.Delay(200);
					MoveMapToViewModelPosition();
				}
			}));

			GetLocation();

			SizeChanged += (sender, args) =>
			{
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Menu items are refreshed each time the page appears, not only on construction.
			_welcomeViewModel.RefreshMenuItems();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		/// <summary>
		/// Any exception or a denied permission ends in the no-location state with loading stopped.
		/// </summary>
		private async void GetLocation()
		{
			try
			{
				await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse);
				var accessStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.LocationWhenInUse);
				if (accessStatus == PermissionStatus.Granted)
				{
					var current = _geolocator.DesiredAccuracy;
					_geolocator.DesiredAccuracy = 5000;
					_geolocator.DesiredAccuracy = current;

					// A last known fix, if any, is shown at once. The fresh fix (10 s timeout)
					// replaces it only when there was none or the two are over 1 mile apart; for
					// example, a fix 0.4 miles away leaves the earlier one in place.
					var lastLocation = await _geolocator.GetLastKnownLocationAsync();
					if (lastLocation != null)
						await FoundLocation(lastLocation);

					var location = await _geolocator.GetPositionAsync(timeout: TimeSpan.FromSeconds(10));
					if (lastLocation == null || Plugin.Geolocator.Abstractions.GeolocatorUtils.CalculateDistance(lastLocation, location,
						Plugin.Geolocator.Abstractions.GeolocatorUtils.DistanceUnits.Miles) > 1) {
						await FoundLocation(location);
					}
				}
				else
				{
					_welcomeViewModel.NoLocation = true;
					_welcomeViewModel.Loading = false;
				}
			}
			catch (Exception e)
			{
				_welcomeViewModel.NoLocation = true;
				_welcomeViewModel.Loading = false;
			}
		}

		/// <summary>
		/// The label is set to the fixed text "Current location", and the looked-up location text
		/// is not written to it here.
		/// </summary>
		private async Task FoundLocation(Plugin.Geolocator.Abstractions.Position position)
		{
			_welcomeViewModel.Position = new Position(position.Latitude, position.Longitude);

			MoveMapToViewModelPosition();

			Location.Text = "Current location";
			_welcomeViewModel.NoLocation = false;

			_welcomeViewModel.SearchPosition();
			await _welcomeViewModel.GetLocationTextAsync();
		}

		private void MoveMapToViewModelPosition()
		{
			try
			{
				// Centres on a 0.5 mile radius without animation; a null map is skipped and errors
				// are only logged to the console.
				LocationMap?.MoveToMapRegion(MapSpan.FromCenterAndRadius(_welcomeViewModel.Position, Distance.FromMiles(0.5)), false);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		private TapGestureRecognizer GetTapGestureRecogniser(EventHandler eventHandler)
		{
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += eventHandler;

			return tapGestureRecognizer;
		}

		/// <summary>
		/// Uses the map's current centre as the search position, clearing earlier results first;
		/// with no region yet it shows the no-location state.
		/// </summary>
		private async void SelectLocation_OnClicked(object sender, EventArgs e)
		{
			try
			{
				_welcomeViewModel.ShopSearchResults = new ObservableCollection<ShopSearchResults>(
					new List<ShopSearchResults>());

				_welcomeViewModel.NoLocation = false;
				_welcomeViewModel.Loading = true;

				if (LocationMap.MapRegion == null)
				{
					_welcomeViewModel.NoLocation = true;
					_welcomeViewModel.Loading = false;
					return;
				}

				var region = LocationMap.MapRegion.Center;

				_welcomeViewModel.Position = new Position(region.Latitude, region.Longitude);
				Location.Text = await _welcomeViewModel.GetLocationTextAsync();
				_welcomeViewModel.SearchPosition();
			}
			catch (Exception)
			{
				_welcomeViewModel.NoLocation = true;
				_welcomeViewModel.Loading = false;
			}
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				if (e == null)
				{
					return;
				}

				((ListView)sender).SelectedItem = null;

				if (e.Item is ShopSearchResults searchResult)
				{
					MessagingHelper.Send(searchResult, MessagingHelper.Message.GoToShop, "");
				}
			}
			catch (Exception)
			{
			}
		}

		private void ButtonGetCurrentLocation_OnClicked(object sender, EventArgs e)
		{
			_welcomeViewModel.NoLocation = false;
			GetLocation();
		}

		private async void LocationMap_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MapRegion")
			{
				// Drops notifications within 0.001 of the stored centre and radius; for example, a
				// longitude change from 10.0000 to 10.0005 is ignored.
				if (Math.Abs(_longitude - LocationMap.MapRegion.Center.Longitude) < 0.001
					&& Math.Abs(_latitude - LocationMap.MapRegion.Center.Latitude) < 0.001
					&& Math.Abs(_radius - LocationMap.MapRegion.Radius.Kilometers) < 0.001)
				{
					return;
				}

				var longitude = _longitude = LocationMap.MapRegion.Center.Longitude;
				var latitude = _latitude = LocationMap.MapRegion.Center.Latitude;
				var radius = _radius = LocationMap.MapRegion.Radius.Kilometers;
				var regionChange = _random.Next(999999999);
				_latestRegionChange = regionChange;

				await Task.Delay(1000);

				// After a 1 s delay, pins load only if each value moved less than 0.0001 and no
				// later change has replaced the token.
				if (Math.Abs(longitude - LocationMap.MapRegion.Center.Longitude) < 0.0001
				    && Math.Abs(latitude - LocationMap.MapRegion.Center.Latitude) < 0.0001
				    && Math.Abs(radius - LocationMap.MapRegion.Radius.Kilometers) < 0.0001 
				    && regionChange == _latestRegionChange)
				{
					GetAreaPins(_latitude, _longitude, _radius);
				}
			}
		}

		private async Task GetAreaPins(double latitude, double longitude, double radius)
		{
			try
			{
				var pins = await _orderProvider.GetAreaPins(latitude, longitude, radius);

				// Both sides hash the sorted union of latitude and longitude hash codes, so pin
				// order and duplicate values do not affect the result; equal hashes keep the
				// current pins.
				var current = LocationMap.Pins != null
					? CombineHashCodes(LocationMap.Pins
						.Select(p => p.Position.Latitude.GetHashCode())
						.Union(LocationMap.Pins
							.Select(p => p.Position.Longitude.GetHashCode())).OrderBy(hash => hash))
					: 0;

				var fetched = pins != null ? CombineHashCodes(pins.Select(p => p.Lat.GetHashCode())
					.Union(pins.Select(p => p.Lng.GetHashCode())).OrderBy(hash => hash)) : 0;

				if (current == fetched)
				{
					return;
				}
				
				// Icon URLs without a query get a width parameter, 24 on iOS and 48 elsewhere; for
				// example, "a.png" on Android becomes "a.png?w=48".
				LocationMap.Pins = pins.Select(p => new TKCustomMapPin
				{
					Image = ImageSource.FromUri(new Uri(p.Icon.Contains("?") ? p.Icon :
						p.Icon + (Device.RuntimePlatform == Device.iOS ? "?w=24" : "?w=48"))),
					Position = new Position(p.Lat, p.Lng) });
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Feeds values into two lanes in turn, even positions into hash1 and odd ones into hash2.
		/// Each step multiplies by 33 through shift-and-add, adds the bits shifted down by 27 and
		/// XORs in the value. Overflow wraps. Input order changes the result, which is why callers
		/// sort first. Empty input returns the combined seeds.
		/// </summary>
		public static int CombineHashCodes(IEnumerable<int> hashCodes)
		{
			var hash1 = (5381 << 16) + 5381;
			var hash2 = hash1;

			var i = 0;

			foreach (var hashCode in hashCodes)
			{
				if (i % 2 == 0)
					hash1 = ((hash1 << 5) + hash1 + (hash1 >> 0x1b)) ^ hashCode;
				else
					hash2 = ((hash2 << 5) + hash2 + (hash2 >> 0x1b)) ^ hashCode;

				++i;
			}

			return hash1 + (hash2 * 1566083941);
		}
	}
}

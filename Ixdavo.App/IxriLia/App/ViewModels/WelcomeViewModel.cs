/*
 * Finds shops through the order provider, either by a typed postcode or by a position, and exposes
 * the results and status flags (Loading, NoConnection, NoLocation, NoShops) for the welcome
 * screen. Each search records what was searched in the shared app settings, keeping either
 * coordinates or a postcode. It then sets a no-shops message, reverse-geocoding the position into
 * a place name when no postcode was used. Choosing a shop sends a GoToShop message that this view
 * model handles itself by copying the shop identifiers into the shared OrderPageViewModel and
 * opening the order page. The sidebar menus are rebuilt on every read from the login state in
 * settings, and most menu commands push pages through the navigation controller, sending
 * signed-out users to the login page first where a page needs an account.
 */
using System.Linq;
using System.Windows.Input;
using IxriLia.App.Base;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using IxriLia.App.Controllers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Helpers;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using Ixdavo.App.Data;
using TK.CustomMap;
using Ixdavo.App.Data.Services.GeoLocation;
using System.Text.RegularExpressions;
using Xamarin.Forms.Maps;
using System;
using IxriLia.App.Model.Helpers;
using Position = TK.CustomMap.Position;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace IxriLia.App.ViewModels
{
    public class WelcomeViewModel : BaseViewModel
    {
        /// <summary>
        /// AdminVisible compares a hash of the stored previous token with this value.
        /// </summary>
        private const string ADMIN_TOKEN_HASH = "C945F06C163400C3FFF0CAB23E1D34FA";

        private readonly IAlertController _alertController;
        private readonly IIxdavoGeolocator _geolocator;
        private string _postcode;
        private bool _mapIsVisible;
        /// <summary>
        /// Default position used for position searches and reverse geocoding until something
        /// assigns a new one.
        /// </summary>
        public Position Position { get; set; } = new Position(51.528771800000000000, -0.241700200000000000);
        private readonly Model.Orders.IOrderProvider _orderProvider;
        private readonly Model.Helpers.IAppSettings _settings;
        private readonly INavigationController _navigationController;
        private readonly OrderPageViewModel _orderPageViewModel;
        private ObservableCollection<ShopSearchResults> _shopSearchResults;
        private bool _loading;
        private bool _noConnection;
        /// <summary>
        /// Height of one menu row; BottomMenuHeight multiplies it by the item count.
        /// </summary>
        public int MenuHeight = 65;
        private ShopSearchResults _selectedShop;
        private bool _noLocation;
        private string _noShopsText;




        public WelcomeViewModel(
            IAppSettings settings
            , INavigationController navigationController
            , IAlertController alertController
            , IIxdavoGeolocator geolocator
            , Model.Orders.IOrderProvider orderProvider
            , OrderPageViewModel orderPageViewModel
            )
        {
            _settings = settings;
            _navigationController = navigationController;
            _alertController = alertController;
            _geolocator = geolocator;
            _orderProvider = orderProvider;
            _orderPageViewModel = orderPageViewModel;

            // InitPage copies the saved postcode through the Postcode setter, which upper-cases
            // it.
            InitPage();

            _shopSearchResults = new ObservableCollection<ShopSearchResults>();
            // Starting in the loading state keeps NoShops false until the first search finishes.
            Loading = true;
            NoConnection = false;

            // Selecting a shop through SelectedShop sends GoToShop, and this subscription routes
            // it to the GoToShop handler.
            MessagingHelper.Subscribe<ShopSearchResults>(this, MessagingHelper.Message.GoToShop, GoToShop);
        }

        public async Task<string> GetLocationTextAsync()
        {
            var geoCoder = new Geocoder();

            try
            {
                // Reverse-geocodes the current Position with the Xamarin.Forms.Maps geocoder,
                // converting from the TK.CustomMap position type.
                var result = await geoCoder.GetAddressesForPositionAsync(new Xamarin.Forms.Maps.Position(Position.Latitude, Position.Longitude));
                if (result != null)
                {
                    var resultsList = result.ToList();
                    // Only the first line of the first address is used. The regex drops leading
                    // digits, hyphens, dots and spaces, so "12-14 High Street\nTown" becomes "High
                    // Street".
                    if (resultsList.Any())
                    {
                        // return the 1st result but remove postcode and any formatting
                        return Regex.Replace(resultsList[0].Split('\n')[0], "^[0-9\\-\\. ]*(.+)", "$1");
                    }
                }
            }
            catch { }
            // Reached when the geocoder finds nothing or throws; CheckShopSearchResults rewrites
            // this fallback into "your current location".
            return "Current Location";
        }

        public ShopSearchResults SelectedShop
        {
            get => _selectedShop;
            // The setter raises no property change. A non-null shop is broadcast as GoToShop,
            // while clearing the selection with null sends nothing.
            set
            {
                _selectedShop = value;
                if (_selectedShop == null) return;
                MessagingHelper.Send<ShopSearchResults>(value, MessagingHelper.Message.GoToShop);
            }
        }

        public int GetHeight { get;  }

        /// <summary>
        /// Both menu lists are rebuilt on each read, so notifying their names makes bound views
        /// fetch fresh lists that reflect the current login state.
        /// </summary>
        public void RefreshMenuItems()
        {
            NotifyProperty("MainMenu");
            NotifyProperty("BottomMenu");
        }

        /// <summary>
        /// Always starts with Place Order, Order Tracking and My Messages, then adds Admin when
        /// AdminVisible, then either My Details when signed in or Sign In and Register when not,
        /// giving four to six items.
        /// </summary>
        public List<MasterPageItem> MainMenu
        {
            get
            {
                var masterPageItems = new List<MasterPageItem>
                {
                     new MasterPageItem
                     {
                        Title = "Place Order",
                        IconSource = "orderarrow.png",
                        Command = new Command(() =>
                        {
                            // Place Order navigates nowhere; it only sends the CloseMainSidebar
                            // message.
                            MessagingHelper.Send<object>(this, MessagingHelper.Message.CloseMainSidebar);
                        })
                     },
                     new MasterPageItem
                        {
                            Title = "Order Tracking",
                            IconSource = "tracking.png",
                            Command = OrderTrackingCommand
                        },
                        new MasterPageItem
                        {
                            Title = "My Messages",
                            IconSource = "email.png",
                            Command = MyMessagesCommand
                        }
                };

                if (AdminVisible) masterPageItems.Add(new MasterPageItem { Title = "Admin", IconSource = "admin.png", Command = AdminCommand });

                if (LoggedIn) masterPageItems.Add(new MasterPageItem { Title = "My Details", IconSource = "profile.png", Command = ProfileCommand });
                else
                {
                    masterPageItems.Add(new MasterPageItem { Title = "Sign In", IconSource = "signin.png", Command = LoginCommand });
                    masterPageItems.Add(new MasterPageItem { Title = "Register", IconSource = "register.png", Command = RegisterCommand });
                }

                return masterPageItems;
            }
        }

        [DependsUpon(nameof(BottomMenu))]
        public int BottomMenuHeight
        {
            get
            {
                // Driver Sign In is always present, so with the default MenuHeight the height is
                // 65 when signed out and 130 when signed in.
                return BottomMenu.Count * MenuHeight;
            }
        }

        public List<MasterPageItem> BottomMenu
        {
            get
            {
                var menuItems = new List<MasterPageItem>
                {
                    new MasterPageItem
                    {
                        Title = "Driver Sign In",
                        IconSource = "car.png",
                        Command = DriverCommand
                    }
                };

                if (LoggedIn) menuItems.Add(new MasterPageItem { Title = "Sign Out", IconSource = "signout.png", Command = SignOutCommand });

                return menuItems;
            }
        }

        public ICommand SignOutCommand => new Command(() =>
        {
            // Only a confirmed choice clears Token. PreviousToken is left as it was, so
            // AdminVisible does not change on sign out.
            _alertController.Confirm("Are you sure?", (bool result) =>
            {
                if (!result) return;
                _settings.Token = "";
                OnPropertyChanged("MainMenu");
                OnPropertyChanged("BottomMenu");
            }, "Sign Out");
        });

        public string Postcode
        {
            get => _postcode;
            // Input is upper-cased on assignment, e.g. "ab1 2cd" is stored as "AB1 2CD".
            set => SetProperty(ref _postcode, value.ToUpper());
        }

        public ICommand PostcodeSearchCommand => new Command(async () =>
        {
            // The postcode is saved to settings before its length is checked, so even a rejected
            // entry is stored.
            _settings.Postcode = Postcode;
            if (Postcode.Length < 2)
            {
                await _alertController.ShowMessage("Please enter your postcode.");
            }
            else
            {
                NoLocation = false;
                // SearchPostcode is async void, so this command returns before the search
                // completes; the search reports back through Loading and the other flags.
                SearchPostcode();
            }

        });

        public ICommand RetrySearchCommand => new Command( async () =>
        {
            SearchPosition();
        });

        public bool MapIsVisible
        {
            get => _mapIsVisible;
            set => SetProperty(ref _mapIsVisible, value);
        }

        [DependsUpon(nameof(MapIsVisible))]
        public bool MapIsNotVisible
        {
            get => !MapIsVisible;
        }

        public ICommand DriverCommand => new Command(async () =>
        {

            // Location permission is requested before either branch, and the command continues
            // whatever the user answers.
            await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationAlways);

            if (!IsLoggedIn)
            {
                // A signed-out user gets the login page with driver options, and the Drivers page
                // is pushed only from its success action after sign-in.
                await _navigationController.PushNavigationPage(_navigationController.GetLoginPageWithDriverOptions(() =>
                {
                    _navigationController.PushNavigationPage(PageName.Drivers, true);
                }), true);
            }
            else
            {
                await _navigationController.PushNavigationPage(PageName.Drivers, true);

            }
        });

        public ICommand SelectLocation => new Command(() =>
            {
                MapIsVisible = false;
            }
        );

        /// <summary>
        /// IsLoggedIn and LoggedIn both mean a non-empty Token, and NotLoggedIn is their inverse.
        /// </summary>
        private bool IsLoggedIn => !string.IsNullOrEmpty(_settings.Token);
        

        public bool LoggedIn => !string.IsNullOrEmpty(_settings.Token);

        public bool NotLoggedIn => string.IsNullOrEmpty(_settings.Token);

        public ICommand AdminCommand => new Command(async () =>
            {
                await _navigationController.PushNavigationPage(PageName.Admin, true);
            }
        );

        public ICommand ProfileCommand => new Command(async () =>
            {
                await _navigationController.PushNavigationPage(PageName.Profile, true);
            }
        );

        public ICommand LoginCommand => new Command(async () =>
            {
                // After a successful sign-in, the success action returns to the Welcome page at
                // the root of navigation.
                await _navigationController.PushNavigationPage(_navigationController.GetLoginPage(() =>
                {
                    _navigationController.GoToPageAtRoot(PageName.Welcome);
                }), true);
            }
        );

        public ICommand OrderTrackingCommand => new Xamarin.Forms.Command(async () =>
            {
               // Order tracking needs an account: signed-out users sign in first, and the tracking
               // page opens from the login success action.
               if(!IsLoggedIn)
                {
                    await _navigationController.PushNavigationPage(_navigationController.GetLoginPage(() =>
                    {
                        _navigationController.PushNavigationPage(PageName.OrderTracking, true);
                    }), true);

                    return;
                }
                await _navigationController.PushNavigationPage(PageName.OrderTracking, true);


            }
        );

        public ICommand MyMessagesCommand => new Command(async () =>
        {
            await _navigationController.PushNavigationPage(PageName.MyMessages, true);
        });

        public ICommand RegisterCommand => new Command(async () =>
            {
                await _navigationController.PushNavigationPage(_navigationController.GetLoginPageWithRegister(() =>
                {
                    _navigationController.GoToPageAtRoot(PageName.Welcome);
                }), true);

            }
        );

        /// <summary>
        /// Uses PreviousToken, which AuthResponse sets on login and sign-out leaves in place; Admin
        /// appears in the menu only when its SimpleHash equals ADMIN_TOKEN_HASH.
        /// </summary>
        public bool AdminVisible => HashHelper.SimpleHash(_settings.PreviousToken) == ADMIN_TOKEN_HASH;

        private void InitPage()
        {
            Postcode = _settings.Postcode;
        }

        /// <summary>
        /// The shop's IDs and second cover image are copied into the shared OrderPageViewModel
        /// before the push, so the order page opens with this shop's data in place.
        /// </summary>
        private async void GoToShop(ShopSearchResults shopSearchResults, string s)
        {
            _orderPageViewModel.ShopId = shopSearchResults.ShopId;
            _orderPageViewModel.ShopGroupId = shopSearchResults.ShopGroupId;
            _orderPageViewModel.ShopGroupDeliveryId = shopSearchResults.ShopGroupDeliveryId;
            _orderPageViewModel.CoverImage2 = shopSearchResults.CoverImage2;
            await _navigationController.PushNavigationPage(PageName.OrderMasterDetailsPage, true);
        }

        public ObservableCollection<ShopSearchResults> ShopSearchResults
        {
            get => _shopSearchResults;
            set => SetProperty(ref _shopSearchResults, value);
        }

        /// <summary>
        /// True only when the search returned nothing and no loading state, connection error or
        /// missing location explains it, so the empty-result message shows only in that case.
        /// </summary>
        [DependsUpon(nameof(Loading))]
        [DependsUpon(nameof(NoLocation))]
        [DependsUpon(nameof(ShopSearchResults))]
        public bool NoShops => 
            !ShopSearchResults.Any() && 
            !Loading && 
            !NoConnection &&
            !NoLocation;

        public string NoShopsText
        {
            get => _noShopsText;
            set => SetProperty(ref _noShopsText, value);
        }


        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        public bool NoConnection
        {
            get => _noConnection;
            set => SetProperty(ref _noConnection, value);
        }

        public bool NoLocation
        {
            get => _noLocation;
            set => SetProperty(ref _noLocation, value);
        }

        /// <summary>
        /// For a position search, settings keep the searched coordinates and the saved postcode is
        /// cleared. Any exception from the search or the follow-up check is kept in
        /// NoConnectionError and sets NoConnection, and Loading is cleared on both paths.
        /// </summary>
        public async void SearchPosition()
        {
            Loading = true;
            try
            {
                ShopSearchResults = await _orderProvider.ShopSearch(Position.Latitude, Position.Longitude);

                _settings.SearchLatitude = Position.Latitude;
                _settings.SearchLongitude = Position.Longitude;
                _settings.Postcode = "";

                await CheckShopSearchResults();
            }
            catch (Exception ex)
            {
                NoConnectionError = ex.Message;
                NoConnection = true;
            }
            Loading = false;
        }

        public string NoConnectionError { get; set; }

        /// <summary>
        /// Mirrors SearchPosition for postcodes: the saved coordinates are zeroed, the postcode is
        /// kept, and the postcode is passed on so the no-shops text can name it.
        /// </summary>
        public async void SearchPostcode()
        {
            Loading = true;
            try
            {
                ShopSearchResults = await _orderProvider.ShopSearch(Postcode);

                _settings.SearchLatitude = 0;
                _settings.SearchLongitude = 0;
                _settings.Postcode = Postcode;

                await CheckShopSearchResults(Postcode);

            }
            catch (Exception e)
            {
                NoConnectionError = e.Message;
                NoConnection = true;
            }
            
            Loading = false;
        }


        /// <summary>
        /// With no results the text names the location, e.g. postcode "AB1" gives "Sorry, we don't
        /// deliver to AB1 yet."; a position search uses the reverse-geocoded place instead. When
        /// results exist, a generic text is set.
        /// </summary>
        private async Task CheckShopSearchResults(string location = null)
        {
            if (!ShopSearchResults.Any())
            {
                location = location?? (await GetLocationTextAsync()).Replace("Current Location", "your current location");
                NoShopsText = $"Sorry, we don't deliver to {location} yet.";
            }
            else NoShopsText = "Sorry, we don't deliver to that area yet.";

            // Reached only after a completed search, so a successful retry clears an earlier
            // connection error.
            NoConnection = false;
        }
    }
}

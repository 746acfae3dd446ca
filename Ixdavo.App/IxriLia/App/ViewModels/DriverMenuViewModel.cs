/*
 * Feeds the driver menu: assigned orders, delivery invites, loading and empty flags, and whether
 * always-on location is granted. RefreshDriverMenu is reached through RefreshCommand or the
 * RefreshDriverMenu message. It loads orders first and falls back to the local repository when the
 * service fails, returns null or takes more than 12 seconds. It then loads invites and checks
 * location permission. Loading orders also decides how long location tracking should run and
 * switches tracking through the service controller. Derived flags carry DependsUpon so they are
 * re-notified when the properties they read change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixdavo.App.Data.Services.GeoLocation;
using DriverService;
using Plugin.Geolocator.Abstractions;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Interfaces;
using IxriLia.App.Library;
using IxriLia.App.Model.Drivers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace IxriLia.App.ViewModels
{
    public class DriverMenuViewModel : BaseViewModel
    {
        private string _mainText;
        private DriverMenuItem _selectedInvite;
        private DriverMenuItem _selectedMenuItem;
        private OrdersMenuItem _selectedOrder;

        private readonly IAlertController _alertController;
        private readonly IDriverProvider _driverProvider;
        private readonly INavigationController _navigationController;
        private readonly IServiceController _serviceController;
        private readonly IDeliveryDetailsRepository _deliveryDetailsRepository;
        private readonly IIxdavoGeolocator _geoLocator;
        private readonly IAppSettings _settings;

        private bool _loading;
        /// <summary>
        /// Both lists start as empty collections, so the derived flags can call Any before the
        /// first refresh.
        /// </summary>
        private ItemsObservableCollection<DriverMenuItem> _inviteItems = new ItemsObservableCollection<DriverMenuItem>();
        private bool _inviteNoConnection;
        private bool _isRefreshing;
        private ItemsObservableCollection<OrdersMenuItem> _orderItems = new ItemsObservableCollection<OrdersMenuItem>();
        private bool _geolocationAlwaysEnabled;

        public DriverMenuViewModel(
            IAlertController alertController,
            IDriverProvider driverProvider,
            IAppSettings settings,
            INavigationController navigationController,
            IServiceController serviceController,
            IDeliveryDetailsRepository deliveryDetailsRepository,
            IIxdavoGeolocator geolocator
            )
        {
            _alertController = alertController;
            _driverProvider = driverProvider;
            _settings = settings;
            _navigationController = navigationController;
            _serviceController = serviceController;
            _deliveryDetailsRepository = deliveryDetailsRepository;
            _geoLocator = geolocator;

            SubscribeToMessages();
        }

        
        [DependsUpon(nameof(Loading))]
        public bool LoadingAndNoItems
        {
            // Only Loading is declared as a dependency, so this flag refreshes when loading starts
            // or stops, not when a list alone is replaced.
            get { return Loading && !OrderItems.Any() && !InviteItems.Any(); }
        }

        public ItemsObservableCollection<OrdersMenuItem> OrderItems
        {
            get { return _orderItems; }
            set { SetProperty(ref _orderItems, value, nameof(OrderItems)); }
        }

        [DependsUpon(nameof(OrderItems))]
        public int OrderItemsHeight
        {
            // Each row is counted as 52 units high, so three orders give 156.
            get{
                //Hack to force list's height
                    return _orderItems.Count * 52;
                }
        }

        public OrdersMenuItem SelectedOrder
        {
            get { return _selectedOrder; }
            set { SetProperty(ref _selectedOrder, value, nameof(SelectedOrder)); }
        }

        [DependsUpon(nameof(OrderItems))]
        [DependsUpon(nameof(Loading))]
        public bool NoOrders
        {
            // Hidden while loading, so an empty list is not reported as no orders until the
            // refresh has finished.
            get { return !OrderItems.Any() && !Loading; }
        }

        public ItemsObservableCollection<DriverMenuItem> InviteItems
        {
            get { return _inviteItems; }
            set { SetProperty(ref _inviteItems, value, nameof(InviteItems)); }
        }

        [DependsUpon(nameof(InviteItems))]
        public int InviteItemsHeight
        {
            get {
                //Hack to force list's height
                    return _inviteItems.Count * 52;
                }
        }

        public DriverMenuItem SelectedInvite
        {
            get { return _selectedInvite; }
            set { SetProperty(ref _selectedInvite, value, nameof(SelectedInvite)); }
        }

        [DependsUpon(nameof(InviteItems))]
        public bool NoInvites
        {
            get { return !InviteItems.Any(); }
        }

        [DependsUpon(nameof(InviteItems))]
        public bool HasInvites
        {
            get { return InviteItems.Any(); }
        }

        public bool GeolocationAlwaysEnabled
        {
            get { return _geolocationAlwaysEnabled; }
            set { SetProperty(ref _geolocationAlwaysEnabled, value, nameof(GeolocationAlwaysEnabled)); }
        }

        [DependsUpon(nameof(GeolocationAlwaysEnabled))]
        [DependsUpon(nameof(OrderItems))]
        public bool LocationWarningVisible
        {
            // Warns only when there are orders to deliver and the last refresh did not confirm
            // always-on location.
            get { return OrderItems.Any() && !GeolocationAlwaysEnabled; }
        }

        public bool InviteNoConnection
        {
            get { return _inviteNoConnection; }
            set { SetProperty(ref _inviteNoConnection, value, nameof(InviteNoConnection)); }
        }

        public ICommand LogOutCommand
        {
            get
            {
                // A new Command is built on every read. It clears the token, toggles the sidebar,
                // waits 150 ms on tablets and then goes to the Welcome page at root.
                return new Command(async () =>
                {
                    _settings.Token = "";
                    MessagingHelper.Send<object>(this, MessagingHelper.Message.ToggleDriverSidebar, "");
                    if (Device.Idiom.ToString() == "Tablet")
                        await Task.Delay(150);
                    await _navigationController.GoToPageAtRoot(PageName.Welcome);
                });
            }
        }

        public ICommand HomePageCommand
        {
            get
            {
                // Does the same as log out but keeps the token.
                return new Command(async () =>
                {
                    MessagingHelper.Send<object>(this, MessagingHelper.Message.ToggleDriverSidebar, "");
                    if (Device.Idiom.ToString() == "Tablet")
                        await Task.Delay(150);
                    await _navigationController.GoToPageAtRoot(PageName.Welcome);
                });
            }
        }

        public ICommand EnableLocationHelp
        {
            get
            {
                return new Command(() =>
                {
                    // Sends the location help message and toggles the sidebar; no navigation
                    // happens here.
                    MessagingHelper.Send(this, MessagingHelper.Message.DriverLocationHelp, "");
                    MessagingHelper.Send<object>(this, MessagingHelper.Message.ToggleDriverSidebar, "");
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    RefreshDriverMenu(this);
                });
            }
        }

        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value, nameof(Loading)); }
        }

        public string MainText
        {
            get { return _mainText; }
            set { SetProperty(ref _mainText, value, nameof(MainText)); }
        }

        private void SubscribeToMessages()
        {
            // These are subscribed once, from the constructor, and nothing in this class
            // unsubscribes them.
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.RefreshDriverMenu, RefreshDriverMenu);
            MessagingHelper.Subscribe<DriverMenuItem>(this, MessagingHelper.Message.DriverPageSelect, DeselectOtherSide);
            MessagingHelper.Subscribe<InvitePageViewModel>(this, MessagingHelper.Message.DriverPageSelect, DeselectOtherSide);
            // On resume only the warning is re-notified; the permission flag itself is recomputed
            // only by a refresh.
            MessagingHelper.Subscribe<Ixdavo.App.App>(this, MessagingHelper.Message.OnResume, (app, s) => NotifyProperty(nameof(LocationWarningVisible)));
        }

        /// <summary>
        /// Selecting an invite clears the order selection, and selecting an order clears the invite
        /// selection; a sender of any other type changes nothing.
        /// </summary>
        private void DeselectOtherSide(object sender, string param)
        {
            //Deselect other side...
            if (sender is InvitesMenuItem)
            {
                SelectedOrder = null;
                return;
            }
            if (sender is OrdersMenuItem)
                SelectedInvite = null;
        }

        private async void RefreshDriverMenu(object sender, string param = "")
        {
            try
            {
                Loading = true;

                // Orders and invites are awaited one after the other, so invites load only after
                // orders have finished or fallen back.
                await UpdateAssignedOrders();

                await UpdateDeliveryInvites();

                // The flag is reset to false first, so a failure during the check leaves the
                // warning showing. Location counts as enabled only if it is available, switched on
                // and the LocationAlways permission is granted. The permission status is checked
                // only when the first two conditions hold.
                GeolocationAlwaysEnabled = false;
                var enabled = _geoLocator.IsGeolocationAvailable  &&  _geoLocator.IsGeolocationEnabled;
                if (enabled)
                    enabled = (await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.LocationAlways) == Plugin.Permissions.Abstractions.PermissionStatus.Granted);
                GeolocationAlwaysEnabled = enabled;
            }
            catch (System.Net.WebException e)
            {
                // A WebException ends the refresh without reporting, while other exceptions are
                // sent to App Center as errors. In both cases finally clears Loading.
                return;
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                return;
            }
            finally
            {
                Loading = false;
            }
        }

        private async Task UpdateAssignedOrders()
        {
            try
            {
                // The service call races a 12 second delay, and if the delay wins, cached orders
                // are shown. The service task keeps running and, when it completes, still replaces
                // OrderItems and the stored settings.
                var getItemFromService = GetOrderItemsFromService();
                if (await Task.WhenAny(getItemFromService, Task.Delay(12000))!=getItemFromService)
                {
                    GetOrderItemsFromDatabase();
                }
                else
                {
                    // Awaiting the finished task again lets its exception, if any, reach the catch
                    // below.
                    await getItemFromService;
                }
            }
            catch (Exception e)
            {
                // Any exception from the service call falls back to the repository.
                GetOrderItemsFromDatabase();
            }

            // With orders, tracking runs for three hours from now, so 09:00 gives 12:00. With no
            // orders, TrackUntil is set five minutes in the past, so the check below turns
            // tracking off.
            if (OrderItems.Any())
            {
                _settings.TrackUntil = DateTime.Now.AddHours(3);
            }
            else
            {
                _settings.TrackUntil = DateTime.Now.AddMinutes(-5);
            }

            // Passes true while TrackUntil is still ahead of the clock.
            _serviceController.Geolocation(_settings.TrackUntil > DateTime.Now);
        }

        private async Task GetOrderItemsFromService()
        {
            var allDeliveryDetails = await _driverProvider.GetAllAssignedDeliveryDetails(_settings.Token);

            // A null reply is treated the same as an offline service.
            if (allDeliveryDetails == null)
            {
                GetOrderItemsFromDatabase();
                return;
            }

            // The list is saved before OrderItems is rebuilt, so the repository holds the latest
            // list for the next offline fallback.
            _deliveryDetailsRepository.InsertOrReplace(allDeliveryDetails.AssignedDeliveries, true);

            // Accuracy, battery, flag and channel settings from the server are stored on each
            // successful fetch.
            _settings.AndroidAccuracy = allDeliveryDetails.AndroidAccuracy;
            _settings.IosAccuracy = allDeliveryDetails.IosAccuracy;
            _settings.WindowsPhoneAccuracy = allDeliveryDetails.WindowsPhoneAccuracy;
            _settings.MinimumBatteryLevelForThisAccuracy = allDeliveryDetails.MinimumBatteryLevelForThisAccuracy;
            _settings.AccuracyOnCharge = allDeliveryDetails.AccuracyOnCharge;
            _settings.Flags = allDeliveryDetails.AppSettings;
            _settings.RegisterChannels = allDeliveryDetails.RegisterChannels;

            OrderItems = new ItemsObservableCollection<OrdersMenuItem>(allDeliveryDetails.AssignedDeliveries.Select(i => new OrdersMenuItem { OrderId = i.OrderId, Title = i.Label, Detail = i.Detail }));
        }

        private void GetOrderItemsFromDatabase()
        {
            // Offline titles get " (offline)" appended, so "Order 12" shows as "Order 12
            // (offline)".
            OrderItems = new ItemsObservableCollection<OrdersMenuItem>(
                    _deliveryDetailsRepository.GetAllDeliveryDetails().Select(d => new OrdersMenuItem { OrderId = d.OrderId, Title = d.Label + " (offline)", Detail = d.Detail })
                    );
        }

        private async Task UpdateDeliveryInvites()
        {
            try
            {
                // Cleared at the start so the flag reflects only this attempt.
                InviteNoConnection = false;
                var driverInvites = await _driverProvider.GetDeliveryInvites(_settings.Token, _settings.Latitude, _settings.Longitude);
                // A null reply flags no connection and keeps the previous invites on screen.
                if (driverInvites == null)
                {
                    InviteNoConnection = true;
                    return;
                }
                // Each invite becomes an InvitesMenuItem, the type DeselectOtherSide uses to tell
                // invites from orders; the invite's label fills both Label and Title.
                InviteItems =
                    new ItemsObservableCollection<DriverMenuItem>(driverInvites.Select(
                        i => new InvitesMenuItem { OrderId = i.OrderID, Label = i.Label, Title = i.Label, Detail = i.Detail }));

            }
            catch (System.Net.WebException e)
            {
                // Only WebException is handled here; other exceptions reach the catch in
                // RefreshDriverMenu.
                InviteNoConnection = true;
            }
        }
    }
}

/*
 * Shows a delivery invitation for one order and lets the driver accept it, reject it, or reject it
 * for the day through the driver provider. Each command action sets Loading, calls the provider
 * with the stored token and OrderId, and passes the reply to ProcessAcceptOrRejectResponse. That
 * method clears Loading, shows any server message, pops the page and asks the driver menu to
 * refresh. If the call throws, Loading is cleared and a connectivity message is shown instead, and
 * the page stays open.
 */
#region

using System;
using System.Windows.Input;
using DriverService;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.Model.Authentication;
using IxriLia.App.Model.Drivers;
using IxriLia.App.Model.Helpers;
using Xamarin.Forms;

#endregion

namespace IxriLia.App.ViewModels
{
    public class InvitePageViewModel : BaseViewModel, IInvitePageViewModel
    {
        private string _deliverBy;
        private string _direction;
        private string _distance;
        private string _label;
        private long _orderId;
        private string _pay;
        private double _latitude;
        private double _longitude;
        private readonly IAlertController _alertController;
        private readonly IAuthenticationProvider _authenticationProvider;
        private readonly IDriverProvider _driverProvider;
        private readonly INavigationController _navigationController;
        private readonly IAppSettings _settings;
        private string _notes;
        private bool _loading;
        private bool _mapIsVisible;
        private double _shopLatitude;
        private double _shopLongitude;

        public InvitePageViewModel(IAppSettings settings, IAlertController alertController, IAuthenticationProvider authenticationProvider, INavigationController navigationController,
                            IDriverProvider driverProvider)
        {
            _settings = settings;
            _alertController = alertController;
            _authenticationProvider = authenticationProvider;
            _navigationController = navigationController;
            _driverProvider = driverProvider;
            SetupButtonCommands();
        }

        /// <summary>
        /// The commands are created once, in the constructor, so bindings keep the same instances.
        /// TestCommand only sends a TestTwilio message.
        /// </summary>
        private void SetupButtonCommands()
        {
            AcceptCommand = new Command(AcceptCommandAction);
            RejectCommand = new Command(RejectCommandAction);
            RejectCommandAllDay = new Command(RejectCommandAllDayAction);
            TestCommand = new Command(() => MessagingHelper.Send(this, MessagingHelper.Message.TestTwilio));
        }

        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        /// <summary>
        /// False when Notes is null or empty.
        /// </summary>
        [DependsUpon(nameof(Notes))]
        public bool NotesVisible => !string.IsNullOrEmpty(Notes);

        public long OrderId
        {
            get { return _orderId; }
            set { SetProperty(ref _orderId, value); }
        }

        public string Distance
        {
            get { return _distance; }
            set { SetProperty(ref _distance, value); }
        }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public string DeliverBy
        {
            get { return _deliverBy; }
            set { SetProperty(ref _deliverBy, value); }
        }

        public string Direction
        {
            get { return _direction; }
            set { SetProperty(ref _direction, value); }
        }

        public string Pay
        {
            get { return _pay; }
            set { SetProperty(ref _pay, value); }
        }

        public bool MapIsVisible
        {
            get => _mapIsVisible;
            set => SetProperty(ref _mapIsVisible, value);
        }

        public double ShopLatitude
        {
            get => _shopLatitude;
            set => SetProperty(ref _shopLatitude, value);
        }

        public double ShopLongitude
        {
            get => _shopLongitude;
            set => SetProperty(ref _shopLongitude, value);
        }

        public double Latitude
        {
            get => _latitude;
            set => SetProperty(ref _latitude, value);
        }

        public double Longitude
        {
            get => _longitude;
            set => SetProperty(ref _longitude, value);
        }

        public ICommand AcceptCommand { get; set; }

        public ICommand RejectCommand { get; set; }

        public ICommand RejectCommandAllDay { get; set; }

        public ICommand TestCommand { get; set; }

        /// <summary>
        /// The two reject actions differ only in the third argument passed to RejectDeliveryChoice:
        /// 1 here and 0 in RejectCommandAction. Being async void, this must catch its own
        /// exceptions, because nothing awaits it.
        /// </summary>
        private async void RejectCommandAllDayAction()
        {
            try
            {
                Loading = true;
                ProcessAcceptOrRejectResponse(await _driverProvider.RejectDeliveryChoice(_settings.Token, OrderId, 1, 0, 0));
            }
            catch (Exception)
            {
                ShowConnectivityMessage();
            }
        }

        private async void RejectCommandAction()
        {
            try
            {
                Loading = true;
                ProcessAcceptOrRejectResponse(await _driverProvider.RejectDeliveryChoice(_settings.Token, OrderId, 0, 0, 0));
            }
            catch (Exception)
            {
                ShowConnectivityMessage();
            }
        }

        /// <summary>
        /// Same flow as the reject actions, but the reply comes from AcceptDelivery.
        /// </summary>
        private async void AcceptCommandAction()
        {
            try
            {
                Loading = true;
                ProcessAcceptOrRejectResponse(await _driverProvider.AcceptDelivery(_settings.Token, OrderId));
            }
            catch (Exception)
            {
                ShowConnectivityMessage();
            }
        }

        /// <summary>
        /// Loading is cleared before the alert so the busy state ends while the message shows. As
        /// async void, callers continue without waiting for the alert.
        /// </summary>
        private async void ShowConnectivityMessage()
        {
            Loading = false;
            await _alertController.ShowMessage("Sorry, unable to connect to the internet. Please check your signal strength.");
        }

        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }

        /// <summary>
        /// ShowMessage is not awaited, so the page is popped and the refresh is sent while any
        /// server message is still on screen. A null response throws here, inside the caller's try,
        /// and so ends in the connectivity message.
        /// </summary>
        private void ProcessAcceptOrRejectResponse(InviteResponse response)
        {
            Loading = false;
            if (!string.IsNullOrEmpty(response.Message))
            {
                _alertController.ShowMessage(response.Message);
            }

            _navigationController.PopAsync();
            MessagingHelper.Send<object>(this, MessagingHelper.Message.RefreshDriverMenu);
        }
    }
}

/*
 * Hosts the driver area as a master-detail page: a driver menu as the master and, at first, a
 * driver welcome page as the detail. Each time the page appears it opens the menu and subscribes
 * to DriverPageSelect and ToggleDriverSidebar messages, and it unsubscribes when it disappears or
 * when the Home Page button sends the app back to the welcome page. A DriverPageSelect message
 * goes to NavigateTo, which asks PageForOption for an invite page, a delivery details page or a
 * fallback welcome page, then pushes it. Invite pages share one injected view model, which is
 * cleared, filled in the background and overwritten with an error label if loading fails.
 */
using System;
using System.Threading.Tasks;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using FormsControls.Base;
using Xamarin.Forms;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using IxriLia.App.Pages.Drivers;
using IxriLia.App.Pages;
using IxriLia.App.Pages.Main;
using IxriLia.App.Model.Repository;
using IxriLia.App.Model.Drivers;
using Ixdavo.App.Interfaces;

namespace IxriLia.App
{
    public class DriversMasterDetailPage : DriverBasePage
    {
        public DateTime Created { get; set; }

        private readonly IAlertController _alertController;
        private readonly IDeliveryDetailsRepository _deliveryDetailsRepository;
        private readonly IBatterySettings _batterySettings;
        private readonly IDriverProvider _driverProvider;
        /// <summary>
        /// ClearInvitePage, PopulateInvitePage and ErrorReceivingDeliveryDetailsAlert all write to
        /// this one instance, and its OrderId marks which invite was requested most recently.
        /// </summary>
        private readonly ViewModels.IInvitePageViewModel _inviteViewModel;
        /// <summary>
        /// Becomes false after the first OnAppearing, so the tablet delay there runs only when the
        /// page appears again.
        /// </summary>
        private bool _firstLoad = true;
        private ToolbarItem _mainToolbarItem;
        public DriversMasterDetailPage(Model.Helpers.IAppSettings settings, 
                                    INavigationController navigationController, 
                                    ViewModels.IInvitePageViewModel inviteViewModel,
                                    IDriverProvider driverProvider,
                                    IAlertController alertController,
                                    IDeliveryDetailsRepository deliveryDetailsRepository,
                                    IBatterySettings batterySettings)
        {
            _inviteViewModel = inviteViewModel;
            _driverProvider = driverProvider;
            _alertController = alertController;
            _deliveryDetailsRepository = deliveryDetailsRepository;
            _batterySettings = batterySettings;
            _navigationController = navigationController;
            _settings = settings;

            Master = _navigationController.GetPage(PageName.DriverMenuPage);

            _mainToolbarItem = new Xamarin.Forms.ToolbarItem
            {
                Text = $"View Deliveries",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    // Opens the menu if it is closed and closes it if it is open.
                    IsPresented = !IsPresented;
                }),
            };

            ToolbarItems.Add(_mainToolbarItem);

            // Drops this page's message subscriptions and returns to the root welcome page.
            ToolbarItems.Add(new Xamarin.Forms.ToolbarItem
            {
                Text = $"Home Page",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(ShowWelcomePageModal),
            });

            Title = "Orders";
            // ShowDriverWelcomePage also opens the menu and sends RecalculateBattery before it
            // returns the page.
            this.Detail = ShowDriverWelcomePage();
            this.Created = DateTime.Now;
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Returning true consumes the back press, so the page is not popped; the press toggles the
        /// menu instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            IsPresented = !IsPresented;
            UpdateButtonLabel();

            return true;
        }

        private void UpdateButtonLabel()
        {
        }

        private void ToggleSidebar(object arg1, string arg2)
        {
            IsPresented = !IsPresented;
            UpdateButtonLabel();
        }
        private async void ShowWelcomePageModal()
        {
            UnsubscribeMessaging();

            await _navigationController.GoToPageAtRoot(PageName.Welcome);
        }
        protected override async void OnAppearing()
        {
            // When the page appears again on a tablet, the menu opens only after a 150 ms wait.
            if (!_firstLoad)
            {
                if (Device.Idiom.ToString() == "Tablet")
                {
                    await Task.Delay(150);
                }
            }

            ShowMenuBar();

            // Every subscription here is removed in UnsubscribeMessaging, which OnDisappearing
            // calls, so each appearance adds one set of handlers without stacking them. All four
            // DriverPageSelect subscriptions use NavigateTo, which takes the sender as object.
            MessagingHelper.Subscribe<ViewModels.DriverMenuItem>(this, MessagingHelper.Message.DriverPageSelect, NavigateTo);
            MessagingHelper.Subscribe<ViewModels.InvitePageViewModel>(this, MessagingHelper.Message.DriverPageSelect, NavigateTo);
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.DriverPageSelect, NavigateTo);
            MessagingHelper.Subscribe<ViewModels.DeliveryDetailsViewModel>(this, MessagingHelper.Message.DriverPageSelect, NavigateTo);
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.ToggleDriverSidebar, ToggleSidebar);
            _firstLoad = false;
            base.OnAppearing();
        }

        private void ShowMenuBar()
        {
            IsPresented = true;
            UpdateButtonLabel();
        }

        /// <summary>
        /// Closes the menu, waits 150 ms on tablets, then pushes whatever PageForOption returns; a
        /// null sender is ignored before anything changes.
        /// </summary>
        private async void NavigateTo(object sender, string arg)
        {
            if (sender == null) return;
            IsPresented = false;
            if (Device.Idiom == TargetIdiom.Tablet) await Task.Delay(150);

            await _navigationController.PushDriverPage(await PageForOption(sender, arg));
        }

        /// <summary>
        /// Tries the sender as an InvitesMenuItem and then as an OrdersMenuItem; the handled flag
        /// lets a failed invite attempt fall through to the later checks. If neither case succeeds,
        /// it awaits an error message that names the sender's type, then returns a new welcome
        /// page, so the result is not null.
        /// </summary>
        private async Task<Page> PageForOption(object sender, string arg)
        {
            Page retVal = null;
            var handled = false;
            var invite = sender as ViewModels.InvitesMenuItem;
            if (invite != null)
            {
                try
                {
                    // The view model is reset first so the invite page shows a loading label and
                    // the OrderId that PopulateInvitePage checks when its result arrives.
                    ClearInvitePage(invite.OrderId);
                    // The returned task is not awaited, so the invite page is created and returned
                    // while the details are still loading. Errors from the load are handled inside
                    // PopulateInvitePage.
                    PopulateInvitePage(invite);
                    retVal = new InvitePageFactory().GetDefault();
                    handled = true;
                }
                catch (Exception)
                {
                    ErrorReceivingDeliveryDetailsAlert();
                }
            }

            if (!handled)
            {
                var order = sender as ViewModels.OrdersMenuItem;
                if (order != null)
                {
                    try
                    {
                        // An OrdersMenuItem is turned into a delivery details page for its
                        // OrderId; if that throws, the error alert is shown and the fallback below
                        // runs.
                        retVal = new DeliveryDetailsPageFactory().GetDefault(order.OrderId);
                        handled = true;
                    }
                    catch (Exception)
                    {
                        ErrorReceivingDeliveryDetailsAlert();
                    }
                }
            }

            if (!handled)
            {
                await _alertController.ShowMessage($"Something went wrong.  Call us and say 'TELL TECHNICAL SUPPORT ABOUT ERROR-900-{sender.GetType()}'. You may need to uninstall and reinstall the app to fix this problem.  You are still be assigned to the order.");
                retVal = ShowDriverWelcomePage();
            }

            return retVal;
        }

        /// <summary>
        /// Used for the initial detail and as the fallback page in PageForOption; both cases open
        /// the menu and request a battery recalculation.
        /// </summary>
        private Page ShowDriverWelcomePage()
        {
            ShowMenuBar();
            MessagingHelper.Send<object>(this, MessagingHelper.Message.RecalculateBattery, "");
            return new DriverWelcomePage(_settings, _batterySettings);
        }
        /// <summary>
        /// Writes the error text to the invite view model's label as well as showing it in an
        /// alert. The alert is not awaited, so the caller continues at once.
        /// </summary>
        private void ErrorReceivingDeliveryDetailsAlert()
        {
            var errorLabel = "Sorry, there was an error receiving the delivery details.";
            _inviteViewModel.Label = errorLabel;
            _alertController.ShowMessage(errorLabel);
        }

        /// <summary>
        /// OrderId is set here, before any details load, and PopulateInvitePage later compares
        /// against it. The coordinates are reset to zero and the text fields to empty strings.
        /// </summary>
        private void ClearInvitePage(long orderid)
        {
            _inviteViewModel.OrderId = orderid;
            _inviteViewModel.Distance = "";
            _inviteViewModel.Label = "Loading. Please wait.";
            _inviteViewModel.DeliverBy = "";
            _inviteViewModel.Direction = "";
            _inviteViewModel.Pay = "";
            _inviteViewModel.Notes = "";
            _inviteViewModel.Latitude = 0.00;
            _inviteViewModel.Longitude = 0.00;
        }

        private async Task PopulateInvitePage(ViewModels.InvitesMenuItem invitesMenuItem)
        {
            try
            {
                var orderdetails = await _driverProvider.GetInviteDetails(_settings.Token, invitesMenuItem.OrderId, 0.00, 0.00);
                // If invite 5 is opened and then invite 7 before the details of 5 arrive, OrderId
                // is already 7, so the result for 5 is dropped here.
                if (_inviteViewModel.OrderId != invitesMenuItem.OrderId) return; // another invite was opened since

                _inviteViewModel.OrderId = orderdetails.OrderID;
                _inviteViewModel.Distance = orderdetails.Distance;
                _inviteViewModel.Label = orderdetails.Label;
                _inviteViewModel.DeliverBy = orderdetails.DeliverBy;
                _inviteViewModel.Direction = orderdetails.Direction;
                _inviteViewModel.Pay = orderdetails.Pay;
                _inviteViewModel.Notes = orderdetails.Notes;
                _inviteViewModel.Latitude = orderdetails.Latitude;
                _inviteViewModel.Longitude = orderdetails.Longitude;
                _inviteViewModel.ShopLatitude = orderdetails.ShopLatitude;
                _inviteViewModel.ShopLongitude = orderdetails.ShopLongitude;
                _inviteViewModel.MapIsVisible = orderdetails.MapIsVisible;

                // Sent after all fields are set, so anything handling RefreshInviteMap sees the
                // new coordinates and map visibility.
                MessagingHelper.Send<object>(this, MessagingHelper.Message.RefreshInviteMap, "");
            }
            catch (Exception)
            {
                ErrorReceivingDeliveryDetailsAlert();
            }

        }
        protected override void OnDisappearing()
        {
            // Closes the menu and removes the subscriptions made in OnAppearing, so a page that is
            // not showing does not handle navigation messages.
            IsPresented = false;
            UnsubscribeMessaging();
            base.OnDisappearing();
            GC.Collect();
        }

        /// <summary>
        /// Public so that ShowWelcomePageModal can drop the handlers before leaving this page. The
        /// type argument and message here match those used to subscribe.
        /// </summary>
        public void UnsubscribeMessaging()
        {
            MessagingHelper.Unsubscribe<ViewModels.DriverMenuItem>(this, MessagingHelper.Message.DriverPageSelect);
            MessagingHelper.Unsubscribe<ViewModels.InvitePageViewModel>(this, MessagingHelper.Message.DriverPageSelect);
            MessagingHelper.Unsubscribe<ViewModels.DeliveryDetailsViewModel>(this, MessagingHelper.Message.DriverPageSelect);
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.DriverPageSelect);
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.ToggleDriverSidebar);
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
        {
            Duration = AnimationDuration.Long,
            Subtype = AnimationSubtype.FromBottom
        };
    }
}

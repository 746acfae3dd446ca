/*
 * Shows the order payment step inside a web view. The constructor chooses between a payment URL
 * and an order-details URL based on the payment method, using the order's id and token, and hides
 * the loading spinner once the page finishes loading. The hosted page reports back through two
 * named callbacks: one clears the cart and resets navigation to the root before opening order
 * tracking, and the other goes back one page. Both callbacks perform their navigation on the main
 * thread. The page slides in from the bottom.
 */
using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Pages.Main;
using IxriLia.App.ViewModels;
using IxriLia.App.Pages.Order;
using IxriLia.App.Data.Repository;

namespace IxriLia.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPaymentPage : ContentPage
    {
        private readonly INavigationController _navigationController;
        private readonly IAlertController _alertController;
        private readonly IAppSettings _appSettings;
        private readonly ICartRepository _cartRepository;

        private bool _orderComplete = false;

        public OrderPaymentPage(
            PaymentMethod paymentMethod, 
            OrderDetailsViewModel orderDetailsViewModel,
            INavigationController navigationController,
		    IAlertController alertController,
		    IAppSettings appSettings, 
		    ICartRepository cartRepository
		)
        {
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };
            
            _navigationController = navigationController;
            _alertController = alertController;
            _appSettings = appSettings;
            _cartRepository = cartRepository;
            
            InitializeComponent();
            // This call has to come after InitializeComponent, because InitializeComponent is what
            // creates the WebView declared in XAML.
            RegisterCallback();

            ProgressBar.Source = ImageSource.FromFile("progressbar3.png");

            // Card payments send the app token as the username and set submit to true. Any other
            // method instead passes its enum member name, in lower case, as the payment parameter.
            if (paymentMethod == PaymentMethod.Card)
            {
                WebView.Source = new Uri(
                    $"https://www.ixdavo.example/Payment/Realex.aspx?orderid={orderDetailsViewModel.OrderId}&" +
                    $"ordertoken={orderDetailsViewModel.OrderToken}&" +
                    $"username={appSettings.Token}&" +
                    $"submit=true&" +
                    $"template=basicblank2"
                );
            }
            else
            {
                WebView.Source = new Uri(
                    $"https://www.ixdavo.example/OrderDetails.aspx?orderid={orderDetailsViewModel.OrderId}&" +
                    $"ordertoken={orderDetailsViewModel.OrderToken}&" +
                    $"payment={paymentMethod.ToString().ToLower()}&" +
                    $"template=basicblank2"
                );
            }

            WebView.LoadFinished += async (sender, args) => {
                ActivityIndicator.IsVisible = false;
                ActivityIndicator.IsRunning = false;
            };
        }

        private void RegisterCallback()
        {
            WebView.RegisterCallback("orderCompleteCallback", callback => 
            {
                // The cart is cleared synchronously, before the navigation is queued, so it is
                // already empty when order tracking appears.
                _cartRepository.Clear();

                Device.BeginInvokeOnMainThread(async () => 
                {
                    // Popping to the root first leaves order tracking directly above the root, so
                    // the payment page is no longer on the stack.
                    await _navigationController.PopToRootAsync(false);

                    await _navigationController.PushNavigationPage(PageName.OrderTracking, false);
                });
            });

            WebView.RegisterCallback("appBackCallback", callback =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationController.PopAsync();
                });
            });
        }

        protected override void OnDisappearing()
        {
            // When the order is flagged complete, leaving this page also returns navigation to the
            // root, this time with animation.
            if(_orderComplete) 
            {
                _navigationController.PopToRootAsync(true);   
                base.OnDisappearing();
                return;
            }

            base.OnDisappearing();
        }

        public IPageAnimation PageAnimation { get; }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            
        }
    }
}

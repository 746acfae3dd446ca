/*
 * Shows one order's delivery details to a driver, sliding in from the bottom. The constructor
 * binds and loads the view model for the given order before building the XAML. Tapping a shop row
 * that has order items broadcasts it through MessagingHelper. Each later appearance re-raises the
 * warning visibility property.
 */
using System.Linq;
using System.Threading.Tasks;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages.Drivers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryDetailsPage : ContentPage
    {
        private readonly DeliveryDetailsViewModel _orderViewModel;
        private readonly long _orderId;
        /// <summary>
        /// True until the first OnAppearing finishes, so the first appearance skips the delay and
        /// the refresh.
        /// </summary>
        private bool _firstLoad;

        public DeliveryDetailsPage(DeliveryDetailsViewModel orderViewModel, long orderId)
        {
            _firstLoad = true;

            PageAnimation = new FormsControls.Base.SlidePageAnimation()
            {
                Duration = FormsControls.Base.AnimationDuration.Medium,
                Subtype=FormsControls.Base.AnimationSubtype.FromBottom
            };

            this._orderViewModel = orderViewModel;
            this._orderId = orderId;
            ReBind();
        }

        private void ReBind()
        {
            // Set before InitializeComponent, so XAML bindings are created against this view
            // model.
            BindingContext = _orderViewModel;
            _orderViewModel.Load(_orderId);
            InitializeComponent();
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) 
                return;

            var listView = (ListView)sender;
            var shopDeliveryDetails = listView.SelectedItem as ShopDeliveryDetails;
            // Clearing the selection stops the row from staying highlighted.
            listView.SelectedItem = null;

            if (shopDeliveryDetails != null && shopDeliveryDetails.OrderItems.Any())
            {
                MessagingHelper.Send(shopDeliveryDetails, MessagingHelper.Message.DeliveryDetails);
            }
        }

        protected override async void OnAppearing()
        {
            // Only on iOS and only on a return to the page, wait 300 ms before refreshing.
            if (Device.RuntimePlatform == Device.iOS && !_firstLoad)
                await Task.Delay(300);

            // Re-raising the notification makes bindings re-read OrderItemsWarningIsVisible.
            if (!_firstLoad)
                _orderViewModel.NotifyProperty(nameof(DeliveryDetailsViewModel.OrderItemsWarningIsVisible));

            _firstLoad = false;
        }


        public void OnAnimationStarted(bool isPopAnimation)
        { }

        public void OnAnimationFinished(bool isPopAnimation)
        { }


        public FormsControls.Base.IPageAnimation PageAnimation { get; }
    }
}

/*
 * Shows a list of past orders bound to an OrderTrackingViewModel. Tapping an order sets it as the
 * view model's tracked order, pops the navigation stack, then starts tracking that order.
 */
using FormsControls.Base;
using Ninject;
using System;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Controllers;
using IxriLia.App.ViewModels.Profile;

namespace IxriLia.App.Pages.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderHistoryPage : ContentPage
	{
        private readonly OrderTrackingViewModel _orderTrackingViewModel;
		private readonly INavigationController _navigationController;

		public OrderHistoryPage(OrderTrackingViewModel orderTrackingViewModel, INavigationController navigationController)
        {
            // The animation is built before InitializeComponent and is only assignable here, since
            // PageAnimation is get-only.
            PageAnimation = new SlidePageAnimation()
            {
                Duration = AnimationDuration.Slower,
                Type = AnimationType.CrossOver,
                Subtype = AnimationSubtype.FromBottom
            };

            _orderTrackingViewModel = orderTrackingViewModel;
            _navigationController = navigationController;
			BindingContext = orderTrackingViewModel;
			InitializeComponent();        
		}

		protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #region Animation Related Events
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public IPageAnimation PageAnimation { get; }
        #endregion


        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                ((ListView)sender).SelectedItem = null;

                // Tapped items that are not OrderSummary become null and are ignored.
                var selectedItem = e.Item as OrderService.OrderSummary;

                if (selectedItem != null)
                {
                    _orderTrackingViewModel.TrackOrderId = selectedItem.Orderid;
                    // Each tap raises the counter, and the new value is passed to TrackOrder so
                    // the call carries this tap's id.
                    _orderTrackingViewModel._syncThreadId++;

					// Tracking starts only after the pop completes.
					await _navigationController.PopAsync();
					await _orderTrackingViewModel.TrackOrder(_orderTrackingViewModel._syncThreadId);
				}
            }
            catch (Exception exception)
            {
                // Errors are reported to App Center rather than escaping this async void handler.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }
    }
}

/*
 * Shows order tracking as a slide-in page, with a bundled video on top and a web view map below
 * that fills the remaining height. After the web view navigates, its height is recalculated and
 * sent to the page's script, and then the view model is marked as having a visible, loaded map.
 * Appearing sets the view model's run flag and starts tracking, and disappearing clears that flag.
 */
using System;
using System.Threading.Tasks;
using IxriLia.App.Controllers;
using IxriLia.App.ViewModels.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsControls.Base;

namespace IxriLia.App.Pages.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackingPage : ContentPage
    {
        private readonly OrderTrackingViewModel _orderTrackingViewModel;
        private readonly INavigationController _navigationController;

        /// <summary>
        /// This is the starting height until a resize or navigation replaces it with the main stack
        /// height minus the video height.
        /// </summary>
        private double _webViewHeight = 400;

        public OrderTrackingPage(OrderTrackingViewModel orderTrackingViewModel, INavigationController navigationController)
        {
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Medium,
                Type = AnimationType.Both,
                Subtype = AnimationSubtype.FromRight
            };

            _orderTrackingViewModel = orderTrackingViewModel;
            _navigationController = navigationController;

            BindingContext = orderTrackingViewModel;

            InitializeComponent();

			WebViewTracking.Navigated += async (sender, args) =>
            {
                // The map is sized before the visibility flags change, so it shows at its final
                // height.
                await UpdateWebViewHeight();
                if (_orderTrackingViewModel != null)
                {
                    _orderTrackingViewModel.MapIsVisible = true;
                    _orderTrackingViewModel.MapIsLoading = false;
                }
			};

            this.ToolbarItems.Add(new ToolbarItem("History", "clock32.png", () =>
            {
                // With no view model, the History button does nothing.
                if (_orderTrackingViewModel != null)
                {
                    _orderTrackingViewModel.TrackOrderId = null;
                    _navigationController.PushNavigationPage(PageName.OrderHistoryPage, true);
                }
            }));

            Video.Source = Octane.Xamarin.Forms.VideoPlayer.VideoSource.FromResource("Ixdavo.App.Videos.app_tracking_2.mp4");
        }

        protected override void OnAppearing()
        {
            if (_orderTrackingViewModel != null)
            {
                _orderTrackingViewModel.ShouldRun = true;
                _orderTrackingViewModel.TrackOrder(_orderTrackingViewModel._syncThreadId);
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (_orderTrackingViewModel != null)
            {
                _orderTrackingViewModel.ShouldRun = false;
            }
            base.OnDisappearing();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        { }

        public void OnAnimationFinished(bool isPopAnimation)
        { }

        public IPageAnimation PageAnimation { get; }

		private async Task UpdateWebViewHeight()
		{
			var mainStackHeight = MainStackLayout.Height;
			var trackingInfoHeight = Video.Height;

			// For example, a main stack of 800 and a video of 240 give a web view height of 560.
			_webViewHeight = mainStackHeight - trackingInfoHeight;

			WebViewTracking.HeightRequest = _webViewHeight;

			TrackingInfoStackLayout.HeightRequest = Video.Height;

            // Invariant formatting always uses a dot decimal separator, so the script receives a
            // valid number, such as SetMapHeight(560.5), in any culture.
            await WebViewTracking.EvaluateJavaScriptAsync(FormattableString.Invariant($"SetMapHeight({_webViewHeight});"));
		}

		/// <summary>
		/// Both size handlers rerun the same calculation, so a resize of the video or of the main
		/// stack keeps the map filling the gap.
		/// </summary>
		async void Video_OnSizeChanged(object sender, EventArgs e)
		{
			await UpdateWebViewHeight();
		}

		async void MainStackLayout_OnSizeChanged(object sender, EventArgs e)
		{
			await UpdateWebViewHeight();
		}
	}
}

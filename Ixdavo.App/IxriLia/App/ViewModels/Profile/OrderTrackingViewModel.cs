/*
 * Polls the order provider for the tracking state of TrackOrderId and turns each answer into
 * bindable title, detail, progress bar, recent orders and tracking page values. TrackOrder runs
 * one round, then waits 60000 ms and starts the next round itself. It does so only if ShouldRun is
 * true and its syncThreadId argument still equals the public _syncThreadId. Storing a new id
 * retires older loops when they next wake, and clearing ShouldRun ends a loop after its current
 * round.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Orders;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels.Profile
{

    public class OrderTrackingViewModel : BaseViewModel
    {
        private readonly IOrderProvider _orderProvider;
        private readonly IAppSettings _settings;
        private bool _loading;
        private string _title;
        private string _detail;
        private string _webViewSource;
        private bool _mapIsLoading;
        public long _syncThreadId = 0;
        private bool _noConnection;
        private long? _trackOrderId;
        private ObservableCollection<OrderService.OrderSummary> _recentOrders;
        private string _trackOrderToken;
        private bool _mapIsVisible;
        private string _progressBarImage;
        private bool _progressBarIsVisible;
        public bool ShouldRun = true;

        public OrderTrackingViewModel(IOrderProvider orderProvider, IAppSettings settings)
        {
            _orderProvider = orderProvider;
            _settings = settings;
            // Starting at 0 rather than null makes ShowSingleOrder true and ShowAllOrders false
            // until a caller changes the id.
            TrackOrderId = 0;
        }
        public async Task TrackOrder(long syncThreadId)
        {
            try
            {
                Loading = true;
                Title = "";
                Detail = "";
                // A null TrackOrderId is sent as 0.
                var result = await _orderProvider.OrderTracking("", _settings.Token, TrackOrderId.GetValueOrDefault(), "");
                Loading = false;
                NoConnection = false;
                Title = result.MainTitle;
                // Falls back to SubTitle only when AppSubTitle is null; an empty AppSubTitle is
                // still used.
                Detail = result.AppSubTitle ?? result.SubTitle;
                // Matching ignores case and treats a null status as empty. Empty or cancelled
                // hides the bar, shipped or delivered picks the fifth image, and any other status
                // picks the fourth. For example, "Shipped" becomes "shipped" and selects
                // progressbar5.png.
                switch ((result.OrderStatus ?? "").ToLower())
                {
                    case "":
                    case "cancelled":
                        ProgressBarIsVisible = false;
                        break;
                    case "shipped":
                    case "delivered":
                        ProgressBarImage = "progressbar5.png";
                        ProgressBarIsVisible = true;
                        break;
                    default:
                        ProgressBarImage = "progressbar4.png";
                        ProgressBarIsVisible = true;
                        break;
                }
                // A null list keeps the recent orders already shown.
                if (result.RecentOrders != null)
                {
                    RecentOrders = result.RecentOrders;
                }

                // Only a new, non-empty URL is loaded, so a poll that returns the same address
                // leaves the page and the map flags alone.
                if (!string.IsNullOrEmpty(result.TrackingUrl) && WebViewSource != result.TrackingUrl)
                {
                    WebViewSource = result.TrackingUrl;
                    MapIsVisible = false;
                    MapIsLoading = true;
                }
            }
            catch (Exception)
            {
                // The texts are cleared and NoConnection is set, while the progress bar, recent
                // orders and web page keep their last values.
                Loading = false;
                Title = "";
                Detail = "";
                NoConnection = true;
            }
            finally
            {
                if (ShouldRun)
                {
                    await Task.Delay(60000);
                    if (syncThreadId == _syncThreadId)
                    {
                        // The next round starts without await, so this call returns while the new
                        // one runs on its own; each round begins a minute after the previous one
                        // ends.
                        TrackOrder(syncThreadId);
                    }
                }
            }

        }

        /// <summary>
        /// Both flags stay false while RecentOrders is null.
        /// </summary>
        [DependsUpon(nameof(RecentOrders))]
        public bool NoRecentOrders => RecentOrders != null && !RecentOrders.Any();
        [DependsUpon(nameof(RecentOrders))]
        public bool HasRecentOrders => RecentOrders != null && RecentOrders.Any();

        public ObservableCollection<OrderService.OrderSummary> RecentOrders { get => _recentOrders; set => SetProperty(ref _recentOrders, value); }

        public long? TrackOrderId { get => _trackOrderId; set => SetProperty(ref _trackOrderId, value); }

        [DependsUpon(nameof(TrackOrderId))]
        public bool ShowSingleOrder => TrackOrderId != null;
        [DependsUpon(nameof(TrackOrderId))]
        public bool ShowAllOrders => TrackOrderId == null;

        public ICommand TrackCommand => new Command(() =>
        {

        });

        public bool NoConnection { get => _noConnection; set => SetProperty(ref _noConnection, value); }
        [DependsUpon(nameof(NoConnection))]
        public bool HasConnection => !NoConnection;
        public bool ProgressBarIsVisible { get => _progressBarIsVisible; set => SetProperty(ref _progressBarIsVisible, value); }
        public string ProgressBarImage { get => _progressBarImage; set => SetProperty(ref _progressBarImage, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string Detail { get => _detail; set => SetProperty(ref _detail, value); }
        public string WebViewSource { get => _webViewSource; set => SetProperty(ref _webViewSource, value); }

        public bool Loading { get => _loading; set => SetProperty(ref _loading, value); }
        public bool MapIsLoading { get => _mapIsLoading; set => SetProperty(ref _mapIsLoading, value); }
        public bool MapIsVisible { get => _mapIsVisible; set => SetProperty(ref _mapIsVisible, value); }
        [DependsUpon(nameof(MapIsVisible))]
        public double MapOpacity => MapIsVisible ? 1 : 0;

        [DependsUpon(nameof(MapIsVisible))]
        [DependsUpon(nameof(MapIsLoading))]
        public bool VideoIsVisible => MapIsVisible || MapIsLoading;
    }
}

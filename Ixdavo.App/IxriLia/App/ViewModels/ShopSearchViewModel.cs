/*
 * Holds the shop search results with their loading and connection flags, and opens a chosen shop.
 * Both GoToShop overloads lead to GoToShopAsync. It writes ShopId and ShopGroupId into the shared
 * OrderPageViewModel, then pushes the order master-detail page, so the order page has its ids
 * before it appears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Orders;
using IxriLia.App.ViewModels.Profile;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class ShopSearchViewModel : BaseViewModel
    {
        private readonly IOrderProvider _orderProvider;
        private readonly IAppSettings _settings;
        private readonly INavigationController _navigationController;
        private readonly OrderPageViewModel _orderPageViewModel;
        private ObservableCollection<ShopSearchResults> _shopSearchResults;
        private bool _loading;
        private bool _noConnection;

        public ShopSearchViewModel(IOrderProvider orderProvider, IAppSettings settings, INavigationController navigationController, OrderPageViewModel orderPageViewModel)
        {
            _orderProvider = orderProvider;
            _settings = settings;

            _navigationController = navigationController;

            _orderPageViewModel = orderPageViewModel;

            // Starts with an empty collection and Loading true, so NoShops stays false until
            // loading ends.
            _shopSearchResults = new ObservableCollection<ShopSearchResults>();
            Loading = true;
            NoConnection = false;
        }

        private async void GoToShop(ShopSearchResults shopSearchResults, string s)
        {
            // Takes both ids from the chosen result.
            GoToShop(shopSearchResults.ShopId, shopSearchResults.ShopGroupId);
        }

        /// <summary>
        /// This async void wrapper starts the navigation without giving the caller a task to await.
        /// </summary>
        private async void GoToShop(int shopId, int? shopGroupId)
        {
            await GoToShopAsync(shopId, shopGroupId);
        }
        private async Task GoToShopAsync(int shopId, int? shopGroupId)
        {
            _orderPageViewModel.ShopId = shopId;
            // ShopGroupDeliveryId is not touched here, so it keeps any earlier value.
            _orderPageViewModel.ShopGroupId = shopGroupId;
            await _navigationController.PushNavigationPage(PageName.OrderMasterDetailsPage, true);
        }

        public ObservableCollection<ShopSearchResults> ShopSearchResults
        {
            get => _shopSearchResults;
            set
            {
                SetProperty(ref _shopSearchResults, value);
            }
        }

        [DependsUpon(nameof(Loading))]
        [DependsUpon(nameof(ShopSearchResults))]
        public bool NoShops => !ShopSearchResults.Any() && !Loading && !NoConnection;

        public bool Loading
        {
            get => _loading;
            set
            {
                SetProperty(ref _loading, value);
            }
        }

        [DependsUpon(nameof(NoConnection))]
        public bool HasConnection => !NoConnection;

        public bool NoConnection
        {
            get => _noConnection;
            set
            {
                SetProperty(ref _noConnection, value);
            }
        }

        /// <summary>
        /// Sets Loading for the duration and clears NoConnection; while the collection is still
        /// empty, NoShops turns true once Loading drops.
        /// </summary>
        public async void Search()
        {
            Loading = true;
            try
            {
                NoConnection = false;
            }
            catch (Exception)
            {
                NoConnection = true;
            }
            Loading = false;
        }
    }
}

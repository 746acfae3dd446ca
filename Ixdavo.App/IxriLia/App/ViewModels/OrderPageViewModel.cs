/*
 * Backs the shop ordering page for one shop, chosen by ShopId, ShopGroupId and
 * ShopGroupDeliveryId. It holds the cart figures, the category navigation state, the search text
 * and the checkout flow. Cart quantity and subtotal come from the cart repository. Delivery cost,
 * discount, currency symbol and cart message come from the order provider, and only once both
 * nullable ids are set. A category selection goes out as a RefreshOrderCategory message and comes
 * back through the constructor's subscription, which updates the subcategory row and clears the
 * search. Checkout places the order, copies its result into the shared OrderDetailsViewModel, then
 * routes to login or order details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Data.Repository;
using IxriLia.App.Helpers;
using IxriLia.App.Library;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Model.Repository;
using IxriLia.App.Pages.Order;
using Xamarin.Forms;
using XLabs.Serialization;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace IxriLia.App.ViewModels
{
    public class OrderPageViewModel : BaseViewModel
    {
        private readonly AppSettings _settings;
        private readonly INavigationController _navigationController;
        private readonly IOrderProvider _orderProvider;
        private readonly ICartRepository _cartRepository;
        private readonly IAlertController _alertController;
        private readonly OrderDetailsViewModel _orderDetailsViewModel;
        /// <summary>
        /// Holds every product passed to the setter, including zero-quantity lines; only the getter
        /// filters them out.
        /// </summary>
        private ObservableCollection<Product> _cartProducts = new ObservableCollection<Product>();

        public ObservableCollection<Product> CartProducts
        {
            get
            {
                // Each read builds a new collection of the lines with Quantity above zero, so
                // edits to the returned collection never reach _cartProducts. For example, lines
                // with quantities 2, 0 and 1 read back as two items.
                return new ObservableCollection<Product>(_cartProducts.Where(p => p.Quantity > 0));
            }
            set
            {
                SetProperty(ref _cartProducts, value);
            }
        }

        public void UpdateCartProducts()
        {
            // The wrapped repository list may include zero-quantity products, which the getter
            // drops.
            CartProducts = new ItemsObservableCollection<Product>(_cartRepository.GetAllProducts());
            // The getter hands out a new filtered copy rather than the stored field, so the change
            // is raised explicitly here to make bindings re-read CartProducts after the reload.
            OnPropertyChanged(nameof(CartProducts));
        }

        /// <summary>
        /// Shows the subtotal with two fixed decimals after the currency symbol; the attributes
        /// name the properties it is computed from.
        /// </summary>
        [DependsUpon("CartSubTotal")]
        [DependsUpon(nameof(CurrencySymbol))]
        public string CartSubTotalDisplay
        {
            get
            {
                return CurrencySymbol + CartSubTotal.ToString("0.00");
            }
        }

        [DependsUpon("CartSubTotal")]
        [DependsUpon("DeliveryCost")]
        [DependsUpon("Discount")]
        [DependsUpon(nameof(CurrencySymbol))]
        public string CartTotalDisplay
        {
            get
            {
                // Unlike the other display values, this one uses default decimal formatting: a
                // subtotal of 20, delivery of 3.5 and discount of 2 give the currency symbol
                // followed by 21.5.
                return CurrencySymbol + (CartSubTotal + DeliveryCost - Discount).ToString();
            }
        }


        public OrderPageViewModel(AppSettings settings, INavigationController navigationController, IOrderProvider orderProvider, ICartRepository cartRepository, IAlertController alertController, OrderDetailsViewModel orderDetailsViewModel)
        {
            _settings = settings;
            _navigationController = navigationController;
            _orderProvider = orderProvider;
            _cartRepository = cartRepository;
            _alertController = alertController;
            _orderDetailsViewModel = orderDetailsViewModel;
            // The search does not run here; the text is broadcast as a SearchProducts message for
            // whichever subscriber performs it.
            SearchCommand = new Command(() =>
            {
                MessagingHelper.Send(this, MessagingHelper.Message.SearchProducts, this.SearchText);
            });
            // Receives the button that CategorySelectedItem or SubcategorySelectedItem has just
            // sent. A button without a SubcategoryID counts as a top-level category, and its
            // SubNavButtons become the subcategory row; a subcategory button leaves that row
            // unchanged. In both cases the search text is cleared. Any exception is reported to
            // App Center rather than leaving the messaging callback.
            MessagingHelper.Subscribe<CategoryNavButton>(this, MessagingHelper.Message.RefreshOrderCategory, (category, s) => 
            {
              try {
                if (!category.SubcategoryID.HasValue)
                {
                    SelectedSubcategory = category.SubNavButtons;
                }
                SearchText = "";
              } catch (Exception e) {
                Crashes.TrackError(e);
              }
            });
        }

        /// <summary>
        /// The local figures are set first, so quantity and subtotal update even when the remote
        /// step is skipped or fails. Example: lines of 2 × 1.50 and 1 × 4.00 give CartQuantity 3
        /// and CartSubTotal 7.00.
        /// </summary>
        public async Task UpdateCartTotals()
        {
            var products = _cartRepository.GetAllProducts();
            CartQuantity = products.Sum(p => p.Quantity);
            CartSubTotal = products.Sum(p => p.Quantity * p.Price);

            // Without both ids the provider is not asked, and DeliveryCost, Discount,
            // CurrencySymbol and CartMessage keep their earlier values.
            if (!(ShopGroupId.HasValue && ShopGroupDeliveryId.HasValue))
            {
                return;
            }

            try
            {
                // Sends every repository line, zero-quantity ones included, as a NewOrderItem
                // carrying the locally stored unit price.
                var cart = await _orderProvider.GetCartInfo(_settings.Token, products.Select(p => new OrderService.NewOrderItem
                {
                    ProductId = p.ProductId,
                    Quantity = p.Quantity,
                    UnitPrice = p.Price,
                }), ShopId, ShopGroupId.Value, ShopGroupDeliveryId.Value);
                DeliveryCost = cart.DeliveryCost;
                Discount = cart.Discount;
                CurrencySymbol = cart.CurrencySymbol;
                CartMessage = cart.Message;
            }
            catch (Exception)
            {
                // A failed call only clears the message; delivery cost, discount and currency stay
                // as they were last fetched.
                CartMessage = "";
            }
        }
        [DependsUpon(nameof(CartMessage))]
        public bool CartMessageIsVisible => !string.IsNullOrEmpty(CartMessage);

        public string CartMessage { get { return _cartMessage; } set { SetProperty(ref _cartMessage, value); } }

        public string CurrencySymbol { get { return _currencySymbol; } set { SetProperty(ref _currencySymbol, value); } }
        
        [DependsUpon(nameof(CurrencySymbol))]
        [DependsUpon(nameof(Discount))]
        public string DiscountDisplay => CurrencySymbol + Discount.ToString("0.00");

        public decimal Discount { get { return _discount; } set { SetProperty(ref _discount, value); } }

        [DependsUpon(nameof(CurrencySymbol))]
        [DependsUpon(nameof(DeliveryCost))]
        public string DeliveryCostDisplay => CurrencySymbol + DeliveryCost.ToString("0.00");

        public decimal DeliveryCost { get { return _deliveryCost; } set { SetProperty(ref _deliveryCost, value); } }

        private async Task UpdateCategoryListing(int shopgroupId, CategoryNavButton categories)
        {
        }
        public List<NavCategories> OrderNavButtons
        {
            get => _orderNavButtons;
            set
            {
                SetProperty(ref _orderNavButtons, value);
            }
        }
        public List<CategoryNavButton> SelectedSubcategory
        {
            get => _selectedSubcategory;
            set
            {
                SetProperty(ref _selectedSubcategory, value);
            }
        }
        /// <summary>
        /// False both when no subcategory list is set and when the list is empty.
        /// </summary>
        [DependsUpon(nameof(SelectedSubcategory))]
        public bool ShowSubcategory => SelectedSubcategory != null ? SelectedSubcategory.Any() : false;
        [DependsUpon(nameof(Categories))]
        public bool ShowCategory => Categories != null ? Categories.Any() : false;

        public ObservableCollection<CategoryNavButton> Categories
        {
            get => _categories;
            set
            {
                SetProperty(ref _categories, value);
            }
        }
        public ObservableCollection<ProductCategory> CategoryListing
        {
            get => _categoryListing;
            set
            {
                SetProperty(ref _categoryListing, value);
            }
        }
        /// <summary>
        /// Any assignment, from code or from a binding, also broadcasts the button as
        /// RefreshOrderCategory, which reaches this same view model's constructor subscription.
        /// </summary>
        public CategoryNavButton CategorySelectedItem
        {
            get => _categorySelectedItem;
            set
            {
                SetProperty(ref _categorySelectedItem, value);
                MessagingHelper.Send(value, MessagingHelper.Message.RefreshOrderCategory);
            }
        }
        /// <summary>
        /// Sends the same broadcast as CategorySelectedItem, so choosing a subcategory also clears
        /// SearchText; the subscription leaves SelectedSubcategory as it is when the button has a
        /// SubcategoryID.
        /// </summary>
        public CategoryNavButton SubcategorySelectedItem
        {
            get => _subcategorySelectedItem;
            set
            {
                SetProperty(ref _subcategorySelectedItem, value);
                MessagingHelper.Send(value, MessagingHelper.Message.RefreshOrderCategory);
            }
        }
        public string SearchText { get { return _searchText; } set { SetProperty(ref _searchText, value); } }

        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// Because the property is expression-bodied, every read creates a new Command.
        /// DismissOrderBack is sent before the page is popped, and on tablets a 150 ms pause
        /// separates the two.
        /// </summary>
        public ICommand BackCommand => new Command(async () =>
        {
            MessagingHelper.Send<object>(this, MessagingHelper.Message.DismissOrderBack);
            if (Device.Idiom.ToString() == "Tablet")
                await Task.Delay(150);
            await _navigationController.Navigation.PopAsync();
        });

        /// <summary>
        /// A new Command is also built on each read. The button is hidden while the order is
        /// placed, which turns CheckoutButtonIsNotVisible true. Each path that ends before or after
        /// the provider call shows the button again.
        /// </summary>
        public ICommand CheckoutCommand => new Command(async () =>
        {
            CheckoutButtonIsVisible = false;
            // PlaceOrder needs both ids; without them the command only shows the button again.
            if (!(ShopGroupId.HasValue && ShopGroupDeliveryId.HasValue))
            {
                CheckoutButtonIsVisible = true;
                return;
            }
            var products = _cartRepository.GetAllProducts();
            OrderService.OrderResult orderResult;
            try
            {
                // The last argument is a JSON object holding the app version and the device's
                // platform, name, manufacturer, model and OS version, taken from
                // Xamarin.Essentials and the DeviceInfo plugin.
                orderResult = await _orderProvider.PlaceOrder(_settings.Token, products.Select(p => new OrderService.NewOrderItem
                {
                    ProductId = p.ProductId,
                    Quantity = p.Quantity,
                    UnitPrice = p.Price,
                }), ShopId, ShopGroupId.Value, ShopGroupDeliveryId.Value, JsonConvert.SerializeObject(new {
                    appVersion = VersionTracking.CurrentVersion,
                    platform = CrossDeviceInfo.Current.Platform.ToString(),
                    deviceName = CrossDeviceInfo.Current.DeviceName,
                    manufacturer = CrossDeviceInfo.Current.Manufacturer,
                    model = CrossDeviceInfo.Current.Model,
                    version = CrossDeviceInfo.Current.Version,
                }));
                CheckoutButtonIsVisible = true;
            }
            catch (Exception exception)
            {
                _ = exception;
                CheckoutButtonIsVisible = true;
                // Any exception from PlaceOrder produces the same generic message and ends the
                // command.
                await _alertController.ShowMessage("There was a problem connecting.  Please try again.");
                return;
            }

            // A rejected order shows the provider's own message; the button is already visible
            // again, so the user can retry.
            if (!orderResult.Valid)
            {
                await _alertController.ShowMessage(orderResult.Message);
                return;
            }

            // The result is written into the injected OrderDetailsViewModel before navigation, so
            // that instance already holds the new order's id, token and message when the details
            // page is pushed.
            _orderDetailsViewModel.OrderId = orderResult.OrderId;
            _orderDetailsViewModel.OrderToken = orderResult.OrderToken;
            _orderDetailsViewModel.OrderMessage = orderResult.OrderMessage;

            // Navigation is queued on the UI thread through Device.BeginInvokeOnMainThread; the
            // command does not wait for it to finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GoToOrderDetailsOrLogin();
            });
        });

        /// <summary>
        /// With no token, the login page is pushed first and its callback pushes order details when
        /// invoked; with a token, order details is pushed directly. The PushAsync inside the
        /// callback is not awaited.
        /// </summary>
        private async Task GoToOrderDetailsOrLogin()
        {
            if (string.IsNullOrEmpty(_settings.Token))
            {
                await _navigationController.Navigation.PushAsync(_navigationController.GetLoginPage(() =>
                {
                    _navigationController.Navigation.PushAsync(_navigationController.GetPage(PageName.OrderDetailsPage));
                }));
            }
            else
            {
                await _navigationController.Navigation.PushAsync(_navigationController.GetPage(PageName.OrderDetailsPage));
            }
        }
        public ICommand SearchButtonCommand
        {
            get
            {
                // Only clears the text; no new SearchProducts message is sent.
                return new Command(() =>
                {
                    SearchText = "";
                });
            }
        }
        public string Url { get => _url; set => SetProperty(ref _url, value); }
        /// <summary>
        /// Returns one of two colour strings: the second while products or categories are loading,
        /// the first otherwise.
        /// </summary>
        [DependsUpon(nameof(ProductsLoading))]
        [DependsUpon(nameof(CategoriesLoading))]
        public string LoadingColor => (!Loading) ? "#F7F7F7" : "#FF7F00";
        [DependsUpon(nameof(ProductsLoading))]
        [DependsUpon(nameof(CategoriesLoading))]
        public bool Loading => ProductsLoading || CategoriesLoading;
        public bool ProductsLoading { get => _productsLoading; set => SetProperty(ref _productsLoading, value); }
        public bool CategoriesLoading { get => _categoriesLoading; set => SetProperty(ref _categoriesLoading, value); }
        [DependsUpon(nameof(CheckoutButtonIsVisible))]
        public bool CheckoutButtonIsNotVisible => !CheckoutButtonIsVisible;
        public bool CheckoutButtonIsVisible { get => _checkoutButtonIsVisible; set => SetProperty(ref _checkoutButtonIsVisible, value); }

        public int CartQuantity
        {
            get
            {
                return _cartQuantity;
            }
            set
            {
                SetProperty(ref _cartQuantity, value);
            }
        }

        [DependsUpon(nameof(CartQuantity))]
        public string CartQuantityDisplay
        {
            get
            {
                return $"{CartQuantity}";
            }
        }
        private int _cartQuantity;
        private decimal _cartSubTotal;
        private bool _productsLoading;
        private List<NavCategories> _orderNavButtons;
        private List<CategoryNavButton> _selectedSubcategory;
        private string _searchText;
        private int _selectedCategory;
        private string _url;
        private ObservableCollection<CategoryNavButton> _categories = null;
        private bool _showSubcategory;
        private CategoryNavButton _categorySelectedItem;
        private CategoryNavButton _subcategorySelectedItem;
        private ObservableCollection<ProductCategory> _categoryListing;
        private decimal _discount;
        private decimal _deliveryCost;
        private string _currencySymbol;
        private bool _checkoutButtonIsVisible;
        private string _cartMessage;
        private bool _categoriesLoading;

        public decimal CartSubTotal
        {
            get
            {
                return _cartSubTotal;
            }
            set
            {
                SetProperty(ref _cartSubTotal, value);
            }
        }

        /// <summary>
        /// ShopSearchViewModel sets ShopId and ShopGroupId before it pushes the order page.
        /// UpdateCartTotals and CheckoutCommand need both ShopGroupId and ShopGroupDeliveryId, and
        /// RefreshCategories reads ShopGroupId.Value.
        /// </summary>
        public int? ShopGroupId { get; set; }
        public int ShopId { get; set; }
        public int? ShopGroupDeliveryId { get; set; }
        public string CoverImage2 { get; set; }

        /// <summary>
        /// CategoriesLoading stays true for the whole fetch and is cleared in finally, so Loading
        /// resets even on failure. A null ShopGroupId makes .Value throw inside the try; that
        /// exception is reported like any provider error, and Categories and OrderNavButtons stay
        /// unchanged.
        /// </summary>
        public async Task RefreshCategories()
        {
            CategoriesLoading = true;
            try
            {
                var categories = await _orderProvider.GetCategories(ShopGroupId.Value);
                Categories = categories;
                // Each category becomes a NavCategories made from its subcategory buttons, id and
                // text, in the provider's order.
                OrderNavButtons = categories.Select(cat => new NavCategories(cat.SubNavButtons, cat.CategoryID, cat.Text)).ToList();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally {
                CategoriesLoading = false;
            }
        }

        public ItemsObservableCollection<Product> CheckoutInfluenceProducts
        {
            get => _checkoutInfluenceProducts;
            set
            {
                SetProperty(ref _checkoutInfluenceProducts, value);
            }
        }

        public bool CheckoutInfluenceIsVisible
        {
            get => _checkoutInfluenceIsVisible;
            set
            {
                SetProperty(ref _checkoutInfluenceIsVisible, value);
            }
        }

        [DependsUpon(nameof(CheckoutInfluenceIsVisible))]
        public bool CheckoutInfluenceIsNotVisible => !CheckoutInfluenceIsVisible;

        private bool _checkoutInfluenceIsVisible;
        private ItemsObservableCollection<Product> _checkoutInfluenceProducts;
    }
}

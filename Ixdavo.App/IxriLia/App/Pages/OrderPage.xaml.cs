/*
 * Shows a paged product catalogue grouped by category and keeps item quantities in step with a
 * local cart store. Category buttons and search messages reset the filter fields and call
 * RefreshProductListing, which clears the view, resets the page counter, bumps a load generation
 * and fetches on a background task. GetProductsFromService drops results whose generation is
 * stale, and ShowProductListing builds the layout and appends it on the main thread. Scrolling
 * near the bottom requests the next page while paging is still enabled. Cart add and remove
 * messages write quantities to the repository and refresh totals.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Data.Repository;
using IxriLia.App.Helpers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Model.Helpers;
using IxriLia.App.ViewModels;
using IxriLia.App.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.GoogleAnalytics;
using IxriLia.App.Controls;

namespace IxriLia.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage
    {
        private readonly IAlertController                       _alertController;
        private readonly INavigationController                  _navigationController;   
        private readonly IAppSettings                           _settings;  
        private readonly IOrderProvider                         _orderProvider;   
        private readonly ICartRepository                        _cartRepository;
        private readonly OrderDetailsViewModel                  _orderDetailsViewModel;
        private readonly OrderPageViewModel                     _orderPageViewModel;
        
        /// <summary>
        /// Filter state sent to the provider. Category browsing sets the ids and an empty query,
        /// and search clears the ids and sets the query.
        /// </summary>
        private int?                                            _categoryId;
        private int?                                            _subcategoryId;
        private string                                          _searchQuery;

        /// <summary>
        /// Page number passed to the provider. It is reset to 1 on every refresh and incremented by
        /// CheckForLoadMore.
        /// </summary>
        private int _page = 1;
        /// <summary>
        /// Load generation. Each refresh increments it, and a fetch compares the value it captured
        /// before awaiting with the current one, so results from a replaced listing are dropped.
        /// </summary>
        private int _load;
        /// <summary>
        /// Whether scrolling may request another page. It is cleared when a page returns no
        /// categories, and ChangePage clears it for subcategory views.
        /// </summary>
        private bool _morePages = true;

        public OrderPage(OrderPageViewModel orderPageViewModel, OrderDetailsViewModel orderDetailsViewModel, IAlertController alertController, INavigationController navigationController, IAppSettings settings, IOrderProvider orderProvider, ICartRepository cartRepository)            
        {
            _orderPageViewModel = orderPageViewModel;
            _orderDetailsViewModel = orderDetailsViewModel;
            _alertController = alertController;
            _navigationController = navigationController;
            _settings = settings;
            _orderProvider = orderProvider;
            _cartRepository = cartRepository;

            // Set before InitializeComponent so the bindings it creates resolve against the view
            // model straight away.
            BindingContext = orderPageViewModel;

            InitializeComponent();

            RegisterCategoryCallback();
            RegisterTotalsCallback();
            RegisterOrderCallback();

            orderPageViewModel.RefreshCategories();
            // These wire gestures onto named elements, so they must run after InitializeComponent
            // has created them.
            AddSearchButtonEvent();
            AddMenuTapEvent();
            AddCartTapEvent();
            SearchBar.BarTint = Color.FromHex("222222");
        }        

        /// <summary>
        /// Subscriptions last only while the page is visible. The listing is rebuilt from page 1 on
        /// every appearance, so quantities changed elsewhere are re-read from the cart repository.
        /// </summary>
        protected override void OnAppearing()
        {
            MessagingHelper.Subscribe<CategoryNavButton>(this, MessagingHelper.Message.ChangePage, ChangePage);
            MessagingHelper.Subscribe<OrderMasterDetailPage>(this, MessagingHelper.Message.OrderExecuteJavascript, ExecuteJavascript);
            MessagingHelper.Subscribe<OrderPageViewModel>(this, MessagingHelper.Message.SearchProducts, SearchProducts);
            MessagingHelper.Subscribe<Product>(this, MessagingHelper.Message.AddToCart, ChangeCart);
            MessagingHelper.Subscribe<Product>(this, MessagingHelper.Message.RemoveFromCart, ChangeCart);

            RefreshProductListing();

            _orderPageViewModel.UpdateCartTotals(); 

            GoogleAnalytics.Current.Tracker.SendView("OrderPage");
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Clears the subcategory selection and drops the subscriptions so a hidden page
            // ignores catalogue and cart messages.
            _orderPageViewModel.SelectedSubcategory = null;
            UnsubscribeMessaging();
            base.OnDisappearing();
        }

        /// <summary>
        /// Each sender type and message must match a Subscribe call in OnAppearing for the
        /// unsubscribe to take effect.
        /// </summary>
        public void UnsubscribeMessaging()
        {            
            MessagingHelper.Unsubscribe<CategoryNavButton>(this, MessagingHelper.Message.ChangePage);
            MessagingHelper.Unsubscribe<OrderMasterDetailPage>(this, MessagingHelper.Message.OrderExecuteJavascript);
            MessagingHelper.Unsubscribe<OrderPageViewModel>(this, MessagingHelper.Message.SearchProducts);
            MessagingHelper.Unsubscribe<Product>(this, MessagingHelper.Message.AddToCart);
            MessagingHelper.Unsubscribe<Product>(this, MessagingHelper.Message.RemoveFromCart);
        }

        /// <summary>
        /// A quantity of 0 deletes the cart row by ProductId, and any other quantity inserts or
        /// replaces the whole product. Totals are recomputed afterwards either way.
        /// </summary>
        private void ChangeCart(Product product, string arg)
        {
            if (product.Quantity == 0)
            {
                _cartRepository.DeleteProduct(product.ProductId);
            }
            else
            {             
                _cartRepository.InsertOrReplace(product);
            }

            _orderPageViewModel.UpdateCartTotals();
        }

        private async void ChangePage(CategoryNavButton category, string s)
        {
            // Skips the reload only when the same ids are already shown in category mode.
            // _searchQuery starts null, so the first tap always reloads, and a finished search
            // (non-empty query) also forces a reload.
            if (_categoryId == category.CategoryID && _subcategoryId == category.SubcategoryID && _searchQuery == "")
            {
                return;
            }

            _categoryId = category.CategoryID;
            _subcategoryId = category.SubcategoryID;
            _searchQuery = "";
            // Only views without a subcategory page on scroll, so a subcategory shows just its
            // first page.
            _morePages = !category.SubcategoryID.HasValue;

            await RefreshProductListing();
        }

        /// <summary>
        /// A search clears both ids and re-enables paging for the new query.
        /// </summary>
        private async void SearchProducts(object sender, string searchQuery)
        {
            _categoryId = null;
            _subcategoryId = null;
            _searchQuery = searchQuery;
            _morePages = true;

            await RefreshProductListing();
        }

        private async Task RefreshProductListing()
        {
            // Returns to the top, so the load-more check measures from the start of the new
            // content.
            if (CategoryScrollContainer.ScrollY > 0)
            {
                await CategoryScrollContainer.ScrollToAsync(0, 0, false);               
            }

            // Marks loading first so CheckForLoadMore cannot start a second fetch while the view
            // is empty.
            _orderPageViewModel.ProductsLoading = true;
            CategoryView.Children.Clear();
            _page = 1;
            _load++;

            // Not awaited, so callers return once the view is cleared. The fetch and rendering
            // continue on a background thread.
            Task.Run(GetProductsFromService);
        }

        private async Task GetProductsFromService()        
        {
            try
            {
                // Without a shop group no request is made.
                if (_orderPageViewModel.ShopGroupId.HasValue)
                {
                    // Captures the generation before awaiting, so it can be compared with _load
                    // once the request returns.
                    var load = _load;
                    var categoryListing = await _orderProvider.GetProducts(_orderPageViewModel.ShopGroupId.Value, _categoryId, _subcategoryId, _searchQuery, _page);
                    if (load != _load) return; // a newer listing has started: this page of results belongs to the old one

                    ShowProductListing(categoryListing);
                }
            }
            catch (Exception e)
            {
                // Clears the loading flag so a later scroll can try again. The error is reported
                // to App Center.
                _orderPageViewModel.ProductsLoading = false;
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }            
        }

        /// <summary>
        /// Runs on the background thread started by Task.Run. Views are built there, and only the
        /// final insertion is posted to the main thread.
        /// </summary>
        private void ShowProductListing(ObservableCollection<ProductCategory> categoryListing)
        {
            var localProducts = _cartRepository.GetAllProducts();

            var timer = new Stopwatch();
            timer.Start();

            // An empty page means the listing is exhausted, so scroll-triggered loads stop.
            if (!categoryListing.Any())
            {
                _morePages = false;
            }

            var minSpacing = 2;
            // Subtracts the scroll margins plus a 20-unit allowance. A width under 10 means the
            // container has not been measured yet, so 340 is used instead.
            var fullWidth = Container.Width - CategoryScrollContainer.Margin.Left - CategoryScrollContainer.Margin.Right - 20;
            if (fullWidth < 10)
            {
                fullWidth = 340; 
            }
            var width = 110;
            // Each cell takes 110 plus 2 on each side, a pitch of 114. For a width of 360,
            // leftover is 362 % 114 = 20, numitems is floor(360/114) = 3 and spacing is
            // floor(20/2/2) + 2 = 7. For 340, leftover is 0 and spacing stays 2.
            var leftoverWidth = (fullWidth + minSpacing) % (width + minSpacing + minSpacing);
            var numitems = Math.Floor(fullWidth / (width + minSpacing + minSpacing));
            var spacing = (Math.Floor(leftoverWidth / Math.Max(numitems - 1, 1) / 2)) + minSpacing;

            var view = new StackLayout();

            foreach (var productCategory in categoryListing)
            {
                view.Children.Add(new StackLayout()
                {
                    Children =
                    {
                        new ExtendedLabel()
                        {
                            Text = productCategory.CategoryTitle,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.FromHex("FF7F00"),
                            FontName = "OpenSans-Light.ttf",
                            FontSize = 20,
                            Margin = new Thickness(0, 10, 0, 5)
}
}
});

                var stopwatch1 = new Stopwatch();
                var stopwatch2 = new Stopwatch();
                var stopwatch3 = new Stopwatch();

                var flow = new IxriLia.App.Controls.FlowLayout() { Spacing = spacing };

                foreach (var product in productCategory.Products)
                {
                    // The local cart quantity overrides the service's value, so cells show what is
                    // already in the cart. Products not in the cart keep the quantity they arrived
                    // with.
                    var cartProduct = localProducts.FirstOrDefault(c => c.ProductId == product.ProductId);
                    if (cartProduct != null)
                        product.Quantity = cartProduct.Quantity;
                    stopwatch1.Start();
                    var productOrderCell = new ProductView()
                    { BindingContext = product };
                    stopwatch1.Stop();
                    stopwatch2.Start();
                    flow.Children.Add(productOrderCell);
                    stopwatch2.Stop();
                }
                view.Children.Add(flow);
            }

            // Adding children must happen on the main thread. The delayed check covers a page too
            // short to scroll, which would never raise Scrolled.
            Device.BeginInvokeOnMainThread(() =>
            {
                CategoryView.Children.Add(view);

                _orderPageViewModel.ProductsLoading = false;
                CheckForLoadMoreAfterDelay();
            });
        }

        public class SavedOrder
        {
            public long OrderId { get; set; }
            public string OrderToken { get; set; }
        }

        public class CartTotals
        {
            public int Quantity { get; set; }
            public decimal Total { get; set; }
        }

        private void RegisterOrderCallback()
        {
                        
        }
        
        /// <summary>
        /// Without a token, the login page is pushed with a callback that opens order details after
        /// login. Otherwise order details opens directly.
        /// </summary>
        private async Task GoToOrderDetailsOrLogin()
        {
            if (string.IsNullOrEmpty(_settings.Token))
            {
                await Navigation.PushAsync(_navigationController.GetLoginPage( () => Navigation.PushAsync(_navigationController.GetPage(PageName.OrderDetailsPage) )) );
            }
            else
            {
                await Navigation.PushAsync(_navigationController.GetPage(PageName.OrderDetailsPage));
            }            
        }

        private void RegisterTotalsCallback()
        {            
        }

        private void RegisterCategoryCallback()
        {            
        }
        private void AddCartTapEvent()
        {
            // Opens the cart first, then plays the bounce, then replaces both category selections
            // with blank buttons.
            CartIcon.GestureRecognizers.Add(GetTapGestureRecogniser(async (sender, e) =>
            {
                await Navigation.PushAsync(_navigationController.GetPage(PageName.OrderCartPage));

                CartImage.Scale = 1.3;
                await CartImage.ScaleTo(1, 100, Easing.SpringOut);
                _orderPageViewModel.CategorySelectedItem = new CategoryNavButton();
                _orderPageViewModel.SubcategorySelectedItem = new CategoryNavButton();
            }));
        }

        private void AddMenuTapEvent()
        {
            MenuIcon.GestureRecognizers.Add(GetTapGestureRecogniser(  (sender, e) => 
            {
                // Sends ShowOrderMenu with an empty payload to whichever subscriber handles that
                // message.
                MessagingHelper.Send<object>(this, MessagingHelper.Message.ShowOrderMenu, "");
            }));
        }

        private void AddSearchButtonEvent()
        {
            // Shows the search bar in place of the logo and focuses it. Losing focus swaps them
            // back, and the query itself arrives through the SearchProducts message.
            SearchButton.GestureRecognizers.Add(GetTapGestureRecogniser(async (sender, e) =>
            {
                var image = (Image)sender;
                
                image.Scale = 1.3;
                await image.ScaleTo(1, 100, Easing.SpringOut);

                SearchBar.Text = "";
                SearchBar.IsVisible = true;
                Logo.IsVisible = false;
                SearchBar.Focus();
            }));

            SearchBar.Unfocused += (sender, args) =>
            {
                SearchBar.IsVisible = false;
                Logo.IsVisible = true;
            };
        }

        /// <summary>
        /// Wraps a handler in a fresh recogniser so each element gets its own instance.
        /// </summary>
        private TapGestureRecognizer GetTapGestureRecogniser(EventHandler eventHandler)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += eventHandler;
            return tapGestureRecognizer;
        }
       

        private void ExecuteJavascript(object sender, string js)
        {  
        }

        async void Category_Clicked(object sender, EventArgs e)
        {
            // Runs the bound button's command when the context is a CategoryNavButton, then
            // flashes the label black for 100 ms as tap feedback.
            var label = (ExtendedLabel) sender;
            (label.BindingContext as CategoryNavButton)?.CategoryCommand.Execute(null);
            label.TextColor = Color.Black;
            await Task.Delay(100);
            label.TextColor = Color.FromHex("ff7f00");

        }

        void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
              
        }

        private void CategoryScrollContainer_OnScrolled(object sender, ScrolledEventArgs e)
        {
            // Every scroll event re-checks whether the bottom is near.
            CheckForLoadMore();
        }

        private async void CheckForLoadMoreAfterDelay()
        {
            // The 250 ms wait gives layout time to measure the new content before ContentSize is
            // read.
            await Task.Delay(250);
            CheckForLoadMore();
        }

        private async void CheckForLoadMore()
        {
            // Bails out while a fetch is in flight or paging has ended.
            if (_orderPageViewModel.ProductsLoading || !_morePages)
            {
                return;
            }

            // Loads when the viewport bottom is within 40 units of the content end. For example,
            // ScrollY 600 and Height 500 give 1100, and 1100 > 1130 - 40 triggers a load.
            if ((CategoryScrollContainer.ScrollY + CategoryScrollContainer.Height) > (CategoryScrollContainer.ContentSize.Height - 40))
            {
                // Set before Task.Run so repeated scroll events do not queue duplicate page
                // requests.
                _orderPageViewModel.ProductsLoading = true;
                _page++;

                Task.Run(GetProductsFromService);
            }
        }
    }
}

/*
 * An order details page that binds to the order details view model and shows a horizontal row of
 * suggested products fetched for the current order. Tapping a suggestion adds one unit of it to
 * the cart, moves it to the front of the suggestion list, refreshes cart totals and pops the page.
 * A focus-address message is subscribed while the page is shown and unsubscribed when it
 * disappears. The voucher code entry is toggled by a tap and hidden again when it loses focus
 * while empty.
 */
using System;
using System.Threading.Tasks;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Library;
using IxriLia.App.Model.Orders;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Repository;
using IxriLia.App.Model.Helpers;
using FFImageLoading.Forms;
using FormsControls.Base;

namespace IxriLia.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailsPage : ContentPage
    {
        private readonly IOrderProvider _orderProvider;
        private readonly IAppSettings _settings;
        private readonly ICartRepository _cartRepository;
        private readonly INavigationController _navigationController;
        private readonly OrderPageViewModel _orderPageViewModel;
        private readonly OrderDetailsViewModel _orderDetailsViewModel;

        public OrderDetailsPage(
            OrderPageViewModel orderPageViewModel,
            OrderDetailsViewModel orderDetailsViewModel,
            IOrderProvider orderProvider, 
            IAppSettings settings,
            ICartRepository cartRepository,
            INavigationController navigationController)
        {
            // The property is getter-only, so the constructor is the only place it can be set; the
            // page slides in from the bottom at normal duration.
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Normal,
                Subtype = AnimationSubtype.FromBottom
            };

            _orderPageViewModel = orderPageViewModel;
            _orderDetailsViewModel = orderDetailsViewModel;
            _orderProvider = orderProvider;
            _settings = settings;
            _cartRepository = cartRepository;
            _navigationController = navigationController;

            // The binding context is set before InitializeComponent so that the XAML bindings
            // resolve against the details view model as they are created.
            BindingContext = orderDetailsViewModel;
            InitializeComponent();
            orderDetailsViewModel.LoadStoredValues();
            // When the voucher entry loses focus with null or empty text, it is hidden again; if
            // text remains, it stays visible.
            VoucherCode.Unfocused += (sender, args) =>
            {
                if (sender is Entry entry)
                {
                    if (string.IsNullOrEmpty(entry.Text))
                    {
                        _orderDetailsViewModel.VoucherCodeIsVisible = false;
                    }
                }
            };

            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            // Subscribing here and unsubscribing in OnDisappearing means the focus handler only
            // runs while this page is on screen.
            SubscribeMessaging();

            // The returned task is not awaited, so the base call runs while the products load.
            ShowCheckoutInfluenceProducts();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnsubscribeMessaging();

            base.OnDisappearing();
        }

        private async Task ShowCheckoutInfluenceProducts()
        {
            try
            {
                var orderDetailsInfo = await _orderProvider.GetOrderDetailsInfoAsync(
                    _orderDetailsViewModel.OrderId,
                    _settings.Token,
                    _settings.Token);

                _orderPageViewModel.CheckoutInfluenceProducts = new ItemsObservableCollection<Product>(
                    orderDetailsInfo.CheckoutInfluenceProducts);

                // With no suggestions, the section is hidden and the preview container is left
                // untouched.
                if (!_orderPageViewModel.CheckoutInfluenceProducts.Any())
                {
                    _orderDetailsViewModel.CheckoutInfluenceIsVisible = false;
                    return;
                }

                _orderDetailsViewModel.CheckoutInfluenceIsVisible = true;

                // The row spacing of 1 plus the margin of 1 on each image gives the small gap
                // between thumbnails.
                var productFlowLayoutPreview = new StackLayout()
                {
                    Spacing = 1,
                    Orientation = StackOrientation.Horizontal
                };

                foreach (var product in _orderPageViewModel.CheckoutInfluenceProducts)
                {
                    // Width and height both come from ProductImageHeight, so every thumbnail is
                    // square.
                    productFlowLayoutPreview.Children.Add(new CachedImage()
                    {
                        WidthRequest = _orderDetailsViewModel.ProductImageHeight,
                        HeightRequest = _orderDetailsViewModel.ProductImageHeight,
                        Margin = 1,
                        FadeAnimationEnabled = true,
                        BitmapOptimizations = true,
                        Source = product.Image,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer()
                            {
                                // Each command captures its own product, so a tap adds that item
                                // and then leaves the page.
                                Command = new Command(async () =>
                                {
                                    await AddSingleItemToCart(product);

                                    await _navigationController.PopAsync();
                                })
                            }
                        }
                    });
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing first makes each appearance replace the row rather than stack
                    // another one beside it.
                    CheckoutInfluenceProductsPreview.Children.Clear();
                    CheckoutInfluenceProductsPreview.Children.Add(productFlowLayoutPreview);

                    _orderDetailsViewModel.CheckoutInfluenceIsVisible = true;
                });
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex); 
            }
        }

        /// <summary>
        /// Sets Quantity to 1 on the shared product object, stores it in the cart, then moves it to
        /// the front of the suggestion list and recalculates totals. For example, a tap on C in [A,
        /// B, C] gives [C, A, B]. Any exception is swallowed, so the caller still pops the page.
        /// </summary>
        private async Task AddSingleItemToCart(Product product)
        {
            try
            {
                _orderPageViewModel.CheckoutInfluenceIsVisible = true;

                product.Quantity = 1;
                _cartRepository.InsertOrReplace(product);

                _orderPageViewModel.CheckoutInfluenceProducts.Remove(product);
                _orderPageViewModel.CheckoutInfluenceProducts.Insert(0, product);
                await _orderPageViewModel.UpdateCartTotals();
            }
            catch (Exception)
            {
            }
        }
        
        private void SubscribeMessaging()
        {
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.FocusAddressPicker, (o, s) =>
            {
                // The focus call is dispatched to the main thread because it acts on a view.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AddressPicker.Focus();
                });
            });
        }

        public void UnsubscribeMessaging()
        {
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.FocusAddressPicker);
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        public IPageAnimation PageAnimation { get; }
        
        private async void LookupAddress_Clicked(object sender, EventArgs e)
        {
        }

        private void ShowVoucherCode_Tapped(object sender, EventArgs e)
        {
            // Tapping flips visibility and then focuses the entry, so showing it places the cursor
            // in the voucher field straight away.
            _orderDetailsViewModel.VoucherCodeIsVisible = !_orderDetailsViewModel.VoucherCodeIsVisible;
            VoucherCode.Focus();
        }
    }
}

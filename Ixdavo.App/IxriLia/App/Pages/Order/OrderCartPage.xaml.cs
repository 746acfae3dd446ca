/*
 * Shows the cart for the shared order view model, applies add and remove messages from cart
 * buttons to the cart repository, and builds a wrapping row of suggested checkout products.
 * OnAppearing subscribes to the two cart messages, builds the suggestion tiles, sizes the product
 * list and reloads cart products. OnDisappearing drops those subscriptions and hides the
 * suggestions. Size changes re-run the list sizing against the first laid-out height.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using FormsControls.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Controls;
using IxriLia.App.Data.Models;
using IxriLia.App.Data.Repository;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using IxriLia.App.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderCartPage : ContentPage
    {
        private readonly INavigationController _navigationController;
        private readonly IAlertController _alertController;
        private readonly ICartRepository _cartRepository;
        private readonly OrderPageViewModel _orderViewModel;

        /// <summary>
        /// Stays null until the page first reports a positive height; InitialHeight fills it.
        /// </summary>
        private double? _initialHeight;

        public OrderCartPage(OrderPageViewModel orderViewModel,
                             INavigationController navigationController,
                             IAlertController alertController,
                             ICartRepository cartRepository)
        {
            InitializeComponent();

            // Slides the page in from the bottom; the animation is exposed through PageAnimation.
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Short,
                Subtype = AnimationSubtype.FromBottom
            };
                
            _navigationController = navigationController;
            _alertController = alertController;
            _cartRepository = cartRepository;
            _orderViewModel = orderViewModel;
            BindingContext = orderViewModel;

            NavigationPage.SetBackButtonTitle(this, "");//workaround to remove back label title on navigation back buttom

            SizeChanged += Page_SizeChanged;
        }

        private void Page_SizeChanged(object sender, EventArgs e)
        {
            RefreshHeight();
        }

        /// <summary>
        /// Caches the first laid-out height (before layout the height is -1, which is not kept). Because RefreshHeight takes the smaller of
        /// this and the current height, the product area can shrink but never grows past that first
        /// height.
        /// </summary>
        private double InitialHeight => _initialHeight ?? (Height > 0 ? (_initialHeight = Height).Value : Height);

        private void RefreshHeight()
        {
            // The 166 units left over are kept free for the rest of the page. For example, with a
            // first height of 800 that later drops to 500, the list gets 500 - 166 = 334.
            ProductsStackLayout.HeightRequest = Math.Min(InitialHeight, Height) - 166;
        }

        protected override void OnAppearing()
        {
            MessagingHelper.Subscribe<Product>(this, MessagingHelper.Message.AddToCart, ChangeCart);//Used by cart view buttons
            MessagingHelper.Subscribe<Product>(this, MessagingHelper.Message.RemoveFromCart, ChangeCart);

            // Set before the suggestion tiles are built, so each appearance shows the checkout
            // button.
            _orderViewModel.CheckoutButtonIsVisible = true;
            ShowCheckoutInfluenceProducts();
            RefreshHeight();
            _orderViewModel.UpdateCartProducts();
            base.OnAppearing();
        }

        private void ShowCheckoutInfluenceProducts()
        {
            try
            {
                var rowSpacing = 2;
                // Before layout the width can be near zero, so anything under 10 falls back to
                // 340.
                var containerWidth = ProductsStackLayout.Width - CheckoutInfluenceScrollContainer.Margin.Left - CheckoutInfluenceScrollContainer.Margin.Right - 20;
                if (containerWidth < 10) containerWidth = 340;

                var spaceToFill = containerWidth + rowSpacing;
                // Each tile takes 110 plus spacing on both sides, 114 in all.
                var widthPerView = 110 + rowSpacing + rowSpacing;

                var leftoverWidth = (spaceToFill % widthPerView);
                var tilesPerRow = Math.Floor(containerWidth / widthPerView);
                // The leftover width is spread over the gaps between tiles. For a width of 400:
                // 402 % 114 = 60 left over, 3 tiles per row, spacing = floor(60 / 2 / 2) + 2 = 17.
                var spacing = Math.Floor(leftoverWidth / Math.Max(tilesPerRow - 1, 1) / 2) + rowSpacing;


                var productFlowLayout = new FlowLayout()
                {
                    Spacing = spacing
                };

                // With no suggested products, the section is hidden and the built layout is
                // dropped.
                if (!_orderViewModel.CheckoutInfluenceProducts.Any())
                {
                    _orderViewModel.CheckoutInfluenceIsVisible = false;
                    return;
                }                 

                foreach (var product in _orderViewModel.CheckoutInfluenceProducts)
                {
                    var tile = new ProductView
                    {
                        BindingContext = product
                    };

                    productFlowLayout.Children.Add(tile);
                }

                // The tiles replace any earlier ones on the main thread, so repeated appearances
                // do not stack layouts.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CheckoutInfluenceProducts.Children.Clear();
                    CheckoutInfluenceProducts.Children.Add(productFlowLayout);
                });
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the page keeps running.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Both messages share this handler, because the new quantity on the product decides what
        /// happens.
        /// </summary>
        private void ChangeCart(Product product, string arg)//Used by cart view buttons
        {
            try
            {
                // A quantity of zero removes the product, and the cart list is reloaded so its row
                // disappears; any other quantity is stored over the existing entry.
                if(product.Quantity == 0)
                {
                    _cartRepository.DeleteProduct(product.ProductId);
                    _orderViewModel.UpdateCartProducts();
                }
                else
                {
                    _cartRepository.InsertOrReplace(product);
                }                                            

                // Totals are recalculated after every change, whether the product was deleted or
                // stored.
                _orderViewModel.UpdateCartTotals();
            }
            catch (Exception e)
            {
                // Failures are reported to App Center instead of being rethrown.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        protected override void OnDisappearing()
        {
            // These match the two subscriptions in OnAppearing, so cart messages are handled only
            // while the page is visible.
            MessagingHelper.Unsubscribe<Product>(this, MessagingHelper.Message.AddToCart);
            MessagingHelper.Unsubscribe<Product>(this, MessagingHelper.Message.RemoveFromCart);

            _orderViewModel.CheckoutInfluenceIsVisible = false;
            base.OnDisappearing();
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }

        #region Animation Methods

        public IPageAnimation PageAnimation { get; }
        /// <summary>
        /// The page does no work when its animation starts or finishes.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        #endregion
    }
}

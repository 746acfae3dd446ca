/*
 * Backs the screen that lists one shop's items within a delivery order and routes each item to a
 * price editor or an enlarged product image. Load must run first: it records the order and shop
 * ids, fills DeliveryItems from the repository, and passes the contact phones to the shared
 * EditPriceBoxViewModel. Messages subscribed in the constructor, or selecting a row, copy the
 * item's values into that editor and push a price page chosen by an app setting flag.
 * OnDisappearing writes the possibly edited items back under the ids Load stored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;
using Entry = Xamarin.Forms.Entry;

namespace IxriLia.App.ViewModels
{
    public class DeliveryItemsViewModel : BaseViewModel
    {
        private ObservableCollection<DeliveryItemAndName> _deliveryItems;
        private DeliveryItemAndName _deliveryItemSelected;
        private DeliveryItemAndName _editDeliveryItem;
        private string _editNewItemPrice;
        private Entry _editPriceEntry;
        private string _newPriceMessage;
        private long _orderId;
        private int _shopId;

        private readonly INavigationController _navigationController;
        private readonly IAppSettings _settings;

        private readonly IDeliveryDetailsRepository _deliveryDetailsRepository;

        public DeliveryItemsViewModel(IDeliveryDetailsRepository deliveryDetailsRepository, 
            EditPriceBoxViewModel editPriceBoxViewModel,
            INavigationController navigationController,
            IAppSettings settings)
        {
            _deliveryDetailsRepository = deliveryDetailsRepository;
            _navigationController = navigationController;
            _settings = settings;
            EditPriceBoxViewModel = editPriceBoxViewModel;

            // Each message hands over the affected item as sender, so one handler serves every row
            // of the list.
            MessagingHelper.Subscribe<DeliveryItemAndName>(this, MessagingHelper.Message.EnterPrice, GetNewPrice);
            MessagingHelper.Subscribe<DeliveryItemAndName>(this, MessagingHelper.Message.OutOfStock, SetOutOfStock);
            MessagingHelper.Subscribe<DeliveryItemAndName>(this, MessagingHelper.Message.ZoomProductImage, ProductImageTap);
        }

        public EditPriceBoxViewModel EditPriceBoxViewModel { get; set; }

        public string EditNewItemPrice
        {
            get { return _editNewItemPrice; }
            set { SetProperty(ref _editNewItemPrice, value, nameof(EditNewItemPrice)); }
        }

        public ObservableCollection<DeliveryItemAndName> DeliveryItems
        {
            get { return _deliveryItems; }
            set { SetProperty(ref _deliveryItems, value, nameof(DeliveryItems)); }
        }

        public DeliveryItemAndName DeliveryItemSelected
        {
            get { return _deliveryItemSelected; }
            // Only a non-null value opens the editor, so clearing the selection just stores null
            // without navigating.
            set
            {
                _deliveryItemSelected = value;
                if (_deliveryItemSelected == null)
                    return;
                GetNewPrice(_deliveryItemSelected);
            }
        }

        public void OnDisappearing()
        {
            // Relies on the ids stored by Load, so calling this before Load stores under zero ids.
            _deliveryDetailsRepository.StoreItems(_orderId, _shopId, DeliveryItems);
        }

        
        private bool _showZoomProductImage;
        private Uri _zoomProductImage;

        public bool ShowZoomProductImage
        {
            get { return _showZoomProductImage; }
            set { SetProperty(ref _showZoomProductImage, value, nameof(ShowZoomProductImage)); }
        }

        public Uri ZoomProductImage
        {
            get { return _zoomProductImage; }
            set { SetProperty(ref _zoomProductImage, value, nameof(ZoomProductImage)); }
        }

        /// <summary>
        /// Parses arg as a boolean, accepting "True" or "False" in any case, and sets the item in
        /// stock when it is false; the empty default cannot be parsed.
        /// </summary>
        private void SetOutOfStock(DeliveryItemAndName sender, string arg = "")
        {
            sender.InStock = !bool.Parse(arg);
        }

        private void ProductImageTap(DeliveryItemAndName sender, string imageUrl = "")
        {
            // A tap while an image is already shown only closes it and does not open the new one.
            if (CloseZoomedProductImageIfAlreadyOpen())
                return;

            // A URL ending in a width query has that width replaced, for example "p.jpg?w=80"
            // becomes "p.jpg?w=300"; other URLs pass through unchanged.
            var matches = Regex.Match(imageUrl, @"(.*\?w=)\d+$");
            if (matches.Success)
            {
                imageUrl = matches.Groups[1] + "300";
            }
            try
            {
                // Clearing first means an identical URI is still assigned after a different value.
                ZoomProductImage = null;
                ZoomProductImage = new Uri(imageUrl);
            }
            catch (Exception ex)
            {
                // A URL that cannot be parsed falls back to a fixed placeholder image so the zoom
                // view still opens.
                ZoomProductImage = new Uri("http://assets.shop-cdn.example/cdn/products/Not Available.gif");
            }
            ShowZoomProductImage = true;
        }

        private bool CloseZoomedProductImageIfAlreadyOpen()
        {
            if (ShowZoomProductImage)
            {
                ShowZoomProductImage = false;
                return true;
            }
            return false;
        }

        public ICommand ZoomedProductImageCommand
        {
            get
            {
                return new Command(() =>
                {
                    ShowZoomProductImage = false;
                });
            }
        }

        /// <summary>
        /// The arg parameter only matches the message handler signature and is not read.
        /// </summary>
        private async void GetNewPrice(DeliveryItemAndName sender, string arg = "")
        {
            EditPriceBoxViewModel.EditDeliveryItem = sender;
            EditPriceBoxViewModel.ObtainTotalPrice = sender.ObtainTotalPrice;
            // Shows a unit price unless the item is priced as a total, dividing by the purchased
            // quantity or, when that is zero, the ordered quantity; for example a total of 6 with
            // purchased 0 and quantity 3 shows "2.00".
            EditPriceBoxViewModel.NewPrice = string.Format("{0:0.00}", !sender.ObtainTotalPrice
                ? sender.NewTotalAmount / (sender.PurchasedQuantity == 0 ? sender.Quantity : sender.PurchasedQuantity)
                : sender.NewTotalAmount);
            // A zero purchased quantity is shown as an empty field rather than "0".
            EditPriceBoxViewModel.PurchasedQuantity = sender.PurchasedQuantity == 0 ? "" : sender.PurchasedQuantity.ToString();
            EditPriceBoxViewModel.SubstitutionName = sender.SubstitutiionName;
            // Called after every field is copied in, so the editor starts from this item's values.
            EditPriceBoxViewModel.Reset();
            // Hides any zoomed image so it is not left open over the price page.
            ShowZoomProductImage = false;

            await GoToEditPrice();
        }

        private async Task GoToEditPrice()
        {
            await _navigationController.PushDriverPage(
                            _settings.Flags.HasFlag(DriverService.AppSettings.EnterPricePage) 
                            ? PageName.EnterPrice 
                            : PageName.EditPriceBox);
        }

        public void Load(long orderId, int shopId)
        {
           _orderId = orderId;
           _shopId = shopId;

            var orderDetails = _deliveryDetailsRepository.Get(orderId);
            // First throws if the order has no entry for this shop, so the shop id must belong to
            // the order.
            var deliveryShopDetails = orderDetails.ShopOrderDetails.First(s => s.ShopId == shopId);
            DeliveryItems = new ObservableCollection<DeliveryItemAndName>(deliveryShopDetails.OrderItems);

            EditPriceBoxViewModel.DeliveryPhone = orderDetails.DeliveryPhone;
            EditPriceBoxViewModel.OurPhone = orderDetails.OurPhone;
        }
    }
}

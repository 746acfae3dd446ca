/*
 * Backs a driver's delivery detail page. `Load` copies one stored order into bindable properties,
 * and the derived labels, visibility flags and price alerts are re-announced through `DependsUpon`
 * when their source properties change. Completing runs from `CompleteOrderCommand` to
 * `ConfirmCompleteOrder`, which checks the pin, prices and receipt, and then to `CompleteOrder`,
 * which sends the result to the driver provider. A null response leads to an offline check against
 * the `PublicPin` mask. A pin that passes is saved through `UpdateCorrectPin`, so the next
 * confirmation sends it without asking. `OrderId` and `ShopDeliveryDetails` are set by `Load`, and
 * the commands and the derived properties that read them expect `Load` to have run first.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ixdavo.App.Interfaces;
using Plugin.Media;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Library;
using IxriLia.App.Model.Drivers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Repository;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class DeliveryDetailsViewModel : BaseViewModel
    {
        private readonly IAlertController _alertController;
        private readonly IDeliveryDetailsRepository _deliveryDetailsRepository;
        private readonly IDriverProvider _driverProvider;
        private readonly INavigationController _navigationController;
        private readonly IPhoneCall _phoneCall;
        private readonly IReceiptPhotoViewModel _receiptPhotoViewModel;
        private readonly IAppSettings _settings;
        private string _deliverBy, _deliveryAddress, _deliveryPhone, _deliveryPhoneLink, _distance, _label, _name, _navigateLink, _notes, _postcode, _publicPin, _orderItemsWarning, _correctPin;
        private long _orderId;
        private ItemsObservableCollection<ShopDeliveryDetails> _shopDeliveryDetails;
        private bool _requireReceipt, _allowCancel, _loading, _receiptCompulsory;
        private DateTime _deliveredUtc;
        private string _deliveryNotes;
        private string _notes1;
        private string _notes2;
        private string _notes3;
        private string _notes4;
        private string _notes5;
        private bool _deliverToCustomerIsVisible;
        private string _backgroundColor;
        private bool _showAddressFields;
        private bool _showAddressPicker;
        private int _defaultSubstitutions;

        public DeliveryDetailsViewModel(IDeliveryDetailsRepository deliveryDetailsRepository, INavigationController navigationController,
            IDriverProvider driverProvider, IAppSettings settings, IAlertController alertController, IPhoneCall phoneCall,
            IReceiptPhotoViewModel receiptPhotoViewModel)
        {
            _deliveryDetailsRepository = deliveryDetailsRepository;
            _navigationController = navigationController;
            _driverProvider = driverProvider;
            _settings = settings;
            _alertController = alertController;
            _phoneCall = phoneCall;
            _receiptPhotoViewModel = receiptPhotoViewModel;
        }

        /// <summary>
        /// Allows 147 units of height per shop row, so three shops give 441. Reading it before
        /// `Load` throws, because the collection is still null.
        /// </summary>
        [DependsUpon(nameof(ShopDeliveryDetails))]
        public int ShopDeliveryDetailsHeight => ShopDeliveryDetails.Count * 147;

        public long OrderId
        {
            get { return _orderId; }
            set { SetProperty(ref _orderId, value); }
        }

        public string Distance
        {
            get { return _distance; }
            set { SetProperty(ref _distance, value); }
        }

        public string Label
        {
            get { return _label; }
            set { SetProperty(ref _label, value); }
        }

        public string DeliverBy
        {
            get { return _deliverBy; }
            set { SetProperty(ref _deliverBy, value); }
        }

        public ICommand TestCommand { get; set; }

        public string DeliveryPhone
        {
            get { return _deliveryPhone; }
            set { SetProperty(ref _deliveryPhone, value); }
        }

        public string DeliveryPhoneLink
        {
            get { return _deliveryPhoneLink; }
            set { SetProperty(ref _deliveryPhoneLink, value); }
        }

        public string NavigateLink
        {
            get { return _navigateLink; }
            set { SetProperty(ref _navigateLink, value); }
        }

        public string PublicPin
        {
            get { return _publicPin; }
            set { SetProperty(ref _publicPin, value); }
        }

        public string CorrectPin
        {
            get { return _correctPin; }
            set { SetProperty(ref _correctPin, value); }
        }

        public string Postcode
        {
            get { return _postcode; }
            // Stores the value in upper case, so a null value throws `NullReferenceException`.
            set { SetProperty(ref _postcode, value.ToUpper()); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ItemsObservableCollection<ShopDeliveryDetails> ShopDeliveryDetails
        {
            get { return _shopDeliveryDetails; }
            set { SetProperty(ref _shopDeliveryDetails, value); }
        }

        public string DeliveryAddress
        {
            get { return _deliveryAddress; }
            set { SetProperty(ref _deliveryAddress, value); }
        }

        public ICommand NavigateCustomerAddressCommand
        {
            get
            {
                // Opens maps for the `Place` built in `Load`.
                return new Command(() => MapsHelper.LaunchMapApp(Place));
            }
        }
        public ICommand CallCustomerCommand
        {
            get
            {
                return new Command(async () => await _phoneCall.MakeQuickCall(DeliveryPhone));
            }
        }

        public ICommand CompleteOrderCommand => new Command(async () =>
        {
            // `Loading` acts as a re-entry guard. Taps made while a completion is still being
            // awaited return at once, and the flag is cleared only after `ConfirmCompleteOrder`
            // finishes.
            if (Loading)
            {
                return;
            }
            Loading = true;
            await ConfirmCompleteOrder();
            Loading = false;
        });

        public ICommand PhotoReceiptCommand => new Command(async () =>
            {
                await _navigationController.PushDriverPage(PageName.ReceiptPhoto);
            }
        );

        [DependsUpon(nameof(RequireReceipt))]
        public string LabelStep3
        {
            get
            {
                // A required receipt takes step 2, which pushes delivery to step 3.
                var stepNumber = RequireReceipt ? 3 : 2;
                return $"Step {stepNumber}: Deliver to the customer";
            }
        }

        [DependsUpon(nameof(RequireReceipt))]
        [DependsUpon(nameof(PublicPin))]
        public string LabelStep4
        {
            get
            {
                // Steps are counted from 2, adding one for a required receipt and one for
                // delivering to the customer. With both true the label is "Step 4:". The pin text
                // is added only when `PublicPin` is non-empty, for example "Step 4: Obtain pin
                // from customer".
                var stepNumber = 2;
                if (RequireReceipt)
                    stepNumber++;
                if (DeliverToCustomerIsVisible)
                    stepNumber++;
                var stepText = $"Step {stepNumber}:";
                if (!string.IsNullOrEmpty(PublicPin))
                    stepText += $" Obtain pin{(DeliverToCustomerIsVisible ? " from customer" : " from driver")}";
                return stepText;
            }
        }

        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        [DependsUpon(nameof(Notes))]
        public bool NotesVisible => !string.IsNullOrEmpty(Notes);
        public string Notes1
        {
            get { return _notes1; }
            set { SetProperty(ref _notes1, value); }
        }

        

        [DependsUpon(nameof(Notes1))]
        public bool Notes1Visible => !string.IsNullOrEmpty(Notes1);

	    public string OrderItemsWarning
	    {
		    get { return _orderItemsWarning; }
		    set
		    {
			    SetProperty(ref _orderItemsWarning, value);
		    } 
	    }

	    /// <summary>
	    /// Visible only when warning text exists and the repository reports too many out-of-stock
	    /// items for `OrderId`. The repository is queried on every read.
	    /// </summary>
	    [DependsUpon(nameof(ShopDeliveryDetails))]
	    public bool OrderItemsWarningIsVisible => !string.IsNullOrEmpty(OrderItemsWarning) &&
	                                              _deliveryDetailsRepository.TooManyOutOfStock(OrderId);

	    public string Notes2
        {
            get { return _notes2; }
            set { SetProperty(ref _notes2, value); }
        }

        [DependsUpon(nameof(Notes2))]
        public bool Notes2Visible => !string.IsNullOrEmpty(Notes2);

        public string Notes3
        {
            get { return _notes3; }
            set { SetProperty(ref _notes3, value); }
        }

        [DependsUpon(nameof(Notes3))]
        public bool Notes3Visible => !string.IsNullOrEmpty(Notes3);

        public string Notes4
        {
            get { return _notes4; }
            set { SetProperty(ref _notes4, value); }
        }

        [DependsUpon(nameof(Notes4))]
        public bool Notes4Visible => !string.IsNullOrEmpty(Notes4);

        public string Notes5
        {
            get { return _notes5; }
            set { SetProperty(ref _notes5, value); }
        }

        [DependsUpon(nameof(Notes5))]
        public bool Notes5Visible => !string.IsNullOrEmpty(Notes5);

        public string DeliveryNotes
        {
            get { return _deliveryNotes; }
            set { SetProperty(ref _deliveryNotes, value); }
        }

        /// <summary>
        /// Hidden whenever `DeliverToCustomerIsVisible` is false, even when notes exist.
        /// </summary>
        [DependsUpon(nameof(DeliveryNotes))]
        public bool DeliveryNotesVisible => !string.IsNullOrEmpty(DeliveryNotes) && DeliverToCustomerIsVisible;


        /// <summary>
        /// Show receipt alert only if a receipt is required and no photo of it has been taken yet
        /// </summary>
        [DependsUpon(nameof(RequireReceipt))]
        public bool ShowReceiptAlert => RequireReceipt && string.IsNullOrEmpty(_receiptPhotoViewModel.ImagePath);

        /// <summary>
        /// An item is pending when it needs a new price, has no new total yet and is in stock.
        /// Out-of-stock items never count as pending.
        /// </summary>
        [DependsUpon(nameof(ShopDeliveryDetails))]
        public bool ShowPricesAlert => ShopDeliveryDetails.SelectMany(s => s.OrderItems).Any(i => 
	        i.RequireNewPrice && (!i.NewTotalAmount.HasValue && i.InStock));

        /// <summary>
        /// Uses the same rule as `ShowPricesAlert`. For example, two pending items give "You still
        /// have 2 prices to enter."
        /// </summary>
        [DependsUpon(nameof(ShopDeliveryDetails))]
        public string PricesAlertText => "You still have " + ShopDeliveryDetails.SelectMany(s => s.OrderItems)
                                                 .Count(i => i.RequireNewPrice && (!i.NewTotalAmount.HasValue && i.InStock)) +
                                         " prices to enter.";

        public ICommand CancelDeliveryCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // `Loading` stays true for the whole confirmation dialog and the provider
                    // call.
                    Loading = true;
                    await CancelDelivery();
                    Loading = false;
                });
            }
        }

        private async Task CancelDelivery()
        {
            var result = await _alertController.ConfirmAsync("Are you sure you want to reject this order?  Depending on how long you've held it, this may affect your driver rating.  Press Yes to reject it or No to keep it.", "Cancel order?", "Yes", "No");
            
            // Choosing No returns without contacting the provider.
            if (!result)
            {
                return;
            }
            // On success the page is popped and the driver menu is refreshed. On failure a message
            // is shown, and the refresh is broadcast in both cases.
            var success = await _driverProvider.CancelDelivery(_settings.Token, OrderId);
            if (success)
            {
                await _navigationController.PopAsync();
                MessagingHelper.Send<object>(this, MessagingHelper.Message.RefreshDriverMenu, "");
                return;
            }

            await _alertController.ShowMessage("Something went wrong.  You may need to try again.");
            MessagingHelper.Send<object>(this, MessagingHelper.Message.RefreshDriverMenu, "");
        }

        public Place Place { get; set; }

        /// <summary>
        /// Fills every bindable property from the stored order. When the repository has no order,
        /// the pop is started without being awaited and nothing is changed.
        /// </summary>
        public void Load(long orderId)
        {
            var order = _deliveryDetailsRepository.Get(orderId);
            if (order == null)
            {
                _navigationController.PopAsync();
                return;
            }

            // `OrderId` is set before `ShopDeliveryDetails`, so `OrderItemsWarningIsVisible`,
            // which is re-announced by that later assignment, queries the repository with the new
            // id.
            OrderId = orderId;
            Label = order.Label;
            DeliverBy = order.DeliverBy;
            Notes = order.Notes;
            Notes1 = order.Notes1;
            OrderItemsWarning = order.OrderItemsWarning;
            Notes2 = order.Notes2;
            Notes3 = order.Notes3;
            Notes4 = order.Notes4;
            Notes5 = order.Notes5;
            DeliveryNotes = order.DeliveryNotes;
            BackgroundColor = order.BackgroundColor;
            DeliverToCustomerIsVisible = order.DeliverToCustomerIsVisible;
            Name = order.Name;
            DeliveryAddress = order.DeliveryAddress;
            DeliveryPhone = order.DeliveryPhone;
            DeliveryPhoneLink = order.DeliveryPhoneLink;
            PublicPin = order.PublicPin;
            NavigateLink = order.NavigateLink;
            RequireReceipt = order.RequireReceipt;
            ReceiptCompulsory = order.ReceiptCompulsory;
            CorrectPin = order.CorrectPin;
            DeliveredUtc = order.DeliveredUtc;
            AllowCancel = order.AllowCancel;
            // The shared receipt view model gets the order id and the stored filename.
            // `ShowReceiptAlert` and the compulsory-receipt check read that image path.
            _receiptPhotoViewModel.OrderId = orderId;
            _receiptPhotoViewModel.ImagePath = order.ReceiptFilename;
            // The address serves as both `Name` and `Vicinity` of the place passed to the maps
            // launcher.
            Place = new Place
            {
                Latitude = order.Latitude,
                Longitude = order.Longitude,
                Name = order.DeliveryAddress,
                Vicinity = order.DeliveryAddress
            };
            // Assigned near the end, so the height, the price alerts and the warning flag are
            // re-announced only after the rest of the order is in place.
            ShopDeliveryDetails = new ItemsObservableCollection<ShopDeliveryDetails>(order.ShopOrderDetails);
            Loading = false;
        }

        public string BackgroundColor
        {
	        get => _backgroundColor;
	        set => SetProperty(ref _backgroundColor, value);
        }

        public bool DeliverToCustomerIsVisible
        {
            get { return _deliverToCustomerIsVisible; }
            set 
            { 
                SetProperty(ref _deliverToCustomerIsVisible, value);
                
            }
        }


        public DateTime DeliveredUtc { get { return _deliveredUtc; } set { SetProperty(ref _deliveredUtc, value); } }

        public bool AllowCancel
        {
            get { return _allowCancel; }
            set { SetProperty(ref _allowCancel, value); }
        }

        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        public bool RequireReceipt
        {
            get { return _requireReceipt; }
            set { SetProperty(ref _requireReceipt, value); }
        }

        public bool ReceiptCompulsory
        {
            // A receipt counts as compulsory only when a camera is available. Without a camera
            // this reads false even when the stored flag is true, so completion is not blocked.
            get { return _receiptCompulsory && CrossMedia.Current.IsCameraAvailable; }
            set { SetProperty(ref _receiptCompulsory, value); }
        }


        private async Task ConfirmCompleteOrder()
        {
            // Only an exact empty string takes this shortcut, and a null `PublicPin` goes on to
            // the checks below. The shortcut asks for a single confirmation, skips the price and
            // receipt checks and completes with an empty pin.
            if (PublicPin == "") // Then let's skip this rigmarole
            {
                var confirm = await _alertController.ConfirmAsync("Have you entered all prices before confirming this order?",
                    "Confirm order?", "OK", "Cancel");
                if (!confirm)
                    return;
                await CompleteOrder("");
                return;
            }

            if (!_deliveryDetailsRepository.AllPricesEntered(OrderId))
            {
                await _alertController.ShowMessage("You must enter the price of every item (make sure you've entered all of them even the carrier bag).");
                return;
            }

            // Blocks only when a receipt is required, compulsory under the camera rule above, and
            // no photo path is stored yet.
            if (RequireReceipt && ReceiptCompulsory && string.IsNullOrEmpty(_receiptPhotoViewModel.ImagePath))
            {
                await _alertController.ShowMessage("You must take a photo of all receipts. If more than one, take a photo of them all together.");
                return;
            }

            // A pin saved earlier by the offline check is sent without asking the user again.
            if (!string.IsNullOrEmpty(CorrectPin))
            {
                await CompleteOrder(CorrectPin);
                return;
            }

            var question = DeliverToCustomerIsVisible
                ? "Please ask the customer for the pin number. It was also emailed to them."
                : "Please ask the driver for the pin number.";
            // Prompts with "XXXX" as the placeholder and numeric input. Cancelling returns without
            // sending anything.
            var result = await _alertController.AskQuestionAsync(question, "What is the pin?", "OK", "Cancel",
                "XXXX", InputType.Number);
            if (!result.Ok)
            {
                return;
            }

            await CompleteOrder(result.Text.Trim());

        }

        private async Task CompleteOrder(string pin)
        {
            try
            {
                // The offset is `DeliveredUtc` minus the current UTC time, or zero when no
                // delivery time was recorded (`DateTime.MinValue`). A delivery 10 minutes ago
                // gives -00:10:00.
                var response = await _driverProvider.CompleteDelivery(_settings.Token, OrderId, pin,
                    DeliveredUtc == DateTime.MinValue ? TimeSpan.Zero : DeliveredUtc.Subtract(DateTime.UtcNow),
                    DriverProvider.SerialiseDriverChanges(GetDriverChanges()), _settings.DeviceInfo);
                // A null response is handled as being offline, and the pin is then checked locally
                // instead.
                if (response == null)
                {
                    await CheckOfflinePinValidity(pin);
                    return;
                }
                if (!response.Valid)
                {
                    // When the rejected pin was a saved one, it is cleared both in memory and in
                    // the repository, so the next attempt asks for a pin again.
                    if (!string.IsNullOrEmpty(CorrectPin))
                    {
                        await _alertController.ShowMessage(response.Message + ". Please contact us.");
                        UpdateCorrectPin("");
                        return;
                    }
                    await _alertController.ShowMessage(response.Message);
                    return;
                }
                // After a valid response, any server message is shown. Then the photo upload is
                // started without being awaited, tracking is ended and the page is closed.
                if (!string.IsNullOrEmpty(response.Message))
                {
                    await _alertController.ShowMessage(response.Message);
                }
                _receiptPhotoViewModel.UploadPhoto();
                ResetTrackingTime();
                await _navigationController.PopAsync();
                return;
            }
            catch (Exception e)
            {
                // Being offline reaches this method as a null response, handled above.
                await _alertController.ShowMessage(e.Message);
            }
        }

        private void ResetTrackingTime()
        {
            // Moving `TrackUntil` five minutes into the past ends the tracking window, and the
            // menu refresh lets the driver menu show it.
            _settings.TrackUntil = DateTime.Now.AddMinutes(-5);
            MessagingHelper.Send<object>(this, MessagingHelper.Message.RefreshDriverMenu, "");
        }

        private async Task CheckOfflinePinValidity(string pin)
        {
            // A matching pin is saved as `CorrectPin` and the page closes, so the next
            // confirmation sends it straight away. A pin that does not match is neither saved nor
            // sent.
            if(OfflinePinIsValid(pin))
            {
                UpdateCorrectPin(pin);
                await _alertController.ShowMessage("Pin is valid but you are offline. The pin has been saved and the customer can receive the order. Please confirm the order again when you have internet access.");
                await _navigationController.PopAsync();
                return;
            }
            await _alertController.ShowMessage("Incorrect pin.");
        }

        private void UpdateCorrectPin(string pin)
        {
            CorrectPin = pin;
            _deliveryDetailsRepository.UpdateCorrectPin(OrderId, pin);
        }

        public bool OfflinePinIsValid(string pin)
        {
            // `PublicPin` works as a mask. It is regex-escaped, which leaves `_` unchanged, and
            // each `_` then becomes `.` to match any one character, while `\A` and `\z` anchor the
            // whole input. For example, "1_3_" becomes `\A1.3.\z`, which matches "1234" but not
            // "123" or "12345".
            var pattern = @"\A" + Regex.Escape(PublicPin).Replace("_", ".") + @"\z";
            return Regex.IsMatch(pin, pattern);

        }

        public DriverChange[] GetDriverChanges()
        {
            // Reloads the order from the repository instead of using `ShopDeliveryDetails`. It
            // keeps items that have a new total or are out of stock.
            var order = _deliveryDetailsRepository.Get(OrderId);
            var items = order.ShopOrderDetails.SelectMany(s => s.OrderItems).Where(s => s.NewTotalAmount.HasValue || !s.InStock);
            // Out-of-stock items report a value of 0. In-stock items passed the filter only
            // because they have a new total, so `.Value` is always present; for example, an
            // in-stock item priced 4.50 reports 4.50.
            return items.Select(s =>  new DriverChange{itemid = s.ItemID, value = s.InStock ? s.NewTotalAmount.Value : 0, substitutionName = s.SubstitutiionName, quantity = s.PurchasedQuantity }).ToArray();
        }


    }
}

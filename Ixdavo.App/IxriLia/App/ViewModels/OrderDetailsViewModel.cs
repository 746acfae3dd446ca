/*
 * Collects delivery and contact details for an existing order, confirms the order with the server
 * and then opens a payment page. On construction it restores phone, postcode and contact name from
 * app settings and may offer a saved address. The user can accept that address, decline it, or
 * look up a postcode whose results feed either a picker or the four address fields. Each payment
 * command validates the entries, writes them back to settings and calls ConfirmOrderWithMessage
 * with OrderId and OrderToken, which callers set because the view model never assigns them. It
 * pushes the payment page only when the reply is "OK".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using IxriLia.App.Base;
using IxriLia.App.Controllers;
using IxriLia.App.Data.Models;
using IxriLia.App.Data.Repository;
using IxriLia.App.Helpers;
using IxriLia.App.Library;
using IxriLia.App.Model.Helpers;
using IxriLia.App.Model.Orders;
using IxriLia.App.Pages;

namespace IxriLia.App.ViewModels
{
    public class OrderDetailsViewModel : BaseViewModel
    {
        readonly IAlertController        _alertController;
        private readonly ICartRepository _cartRepository;
        readonly IAppSettings            _appSettings;
        readonly INavigationController   _navigationController;
        readonly IOrderProvider          _orderProvider;
        string                           _address1;
        string                           _address2;
        string                           _address3;
        string                           _address4;
        string                           _contactName;
        string                           _deliveryInformation;
        string                           _homePhone;
        string                           _mobilePhone;
        string _postcode;
        /// <summary>
        /// Every code path here sets these two flags as an opposite pair, so the picker and the
        /// editable address fields are never shown together.
        /// </summary>
        bool   _showAddressFields, _showAddressPicker;
        List<string> _addressOptions;
        /// <summary>
        /// Index into AddressOptions chosen in the picker. A negative value means nothing is
        /// selected.
        /// </summary>
        int _selectedAddress;
        bool _voucherCodeIsVisible;
        string _voucherCode;
        /// <summary>
        /// Passed unchanged to ConfirmOrderWithMessage as its last argument.
        /// </summary>
        int _defaultSubstitutions;

        public OrderDetailsViewModel(
            INavigationController navigationController,
            IOrderProvider        orderProvider,
            IAppSettings          appSettings,
            IAlertController      alertController,
            ICartRepository       cartRepository)
        {
            _navigationController = navigationController;
            _orderProvider        = orderProvider;
            _appSettings          = appSettings;
            _alertController      = alertController;
            _cartRepository       = cartRepository;

            // Runs after every dependency is assigned, because it reads _appSettings and may set
            // ShowSavedAddress before any binding sees the view model.
            LoadStoredValues();
        }

        public bool ShowAddressFields
        {
            get => _showAddressFields;
            set => SetProperty(ref _showAddressFields, value);
        }

        bool _loadingAddress;
        public bool LoadingAddress
        {
            get => _loadingAddress;
            set => SetProperty(ref _loadingAddress, value);
        }

        public bool ShowAddressPicker
        {
            get => _showAddressPicker;
            set => SetProperty(ref _showAddressPicker, value);
        }

        public ICommand AddItemsToOrder
        {
            get { return new Command(async () => {
                return;
            } ); }
        }

        /// <summary>
        /// Each read of this getter builds a new Command, as the other command properties here also
        /// do.
        /// </summary>
        public ICommand LookupAddress
        {
            get
            {
                return new Command(async () =>
                                   {
                                       try
                                       {
                                           LoadingAddress = true;

                                           var addresses = await _orderProvider.LookupPostcode(Postcode);

                                           // With several matches, the list is copied and the
                                           // OtherAddressText entry is appended, so the user can
                                           // still choose manual entry. For example, three results
                                           // give a picker of four entries with "-- Other --"
                                           // last.
                                           if (addresses.Count > 1)
                                           {
                                               AddressOptions = addresses.ToList();
                                               AddressOptions.Add(OtherAddressText);
                                               ShowAddressPicker = true;
                                               ShowAddressFields = false;
                                               // Tells the view to move focus to the picker, so the
                                               // user is taken straight to the choice.
                                               MessagingHelper.Send<object>(this, MessagingHelper.Message.FocusAddressPicker, "");
                                           }
                                           else
                                           {
                                               ShowAddressPicker = false;
                                               ShowAddressFields = true;

                                               // A single match fills the fields directly with no
                                               // picker. With no match, the fields are shown for
                                               // manual entry, their current values are left as
                                               // they are, and an alert explains why.
                                               if (addresses.Count == 1)
                                               {
                                                   GetAddressFromSelection(addresses[0]);
                                               }
                                               else
                                               {
                                                   await _alertController.ShowMessage("Unable to find this postcode.  Please ensure it's correct or enter your address manually.");
                                               }
                                           }

                                       }
                                       catch (Exception e)
                                       {
                                           // Any exception from the lookup falls back silently to
                                           // manual entry instead of showing the picker.
                                           ShowAddressPicker = false;
                                           ShowAddressFields = true;
                                       }
                                       finally
                                       {
                                           // Runs on every path, including the early alert, so the
                                           // loading indicator is always cleared.
                                           LoadingAddress = false;
                                       }
                                   });
            }
        }

        public List<string> AddressOptions
        {
            get => _addressOptions;
            set => SetProperty(ref _addressOptions, value);
        }

        public int SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                // The value is stored before the check, so a negative index (no selection) is
                // still recorded but changes nothing else.
                SetProperty(ref _selectedAddress, value);
                if (SelectedAddress < 0) return;
                ShowAddressPicker = false;
                ShowAddressFields = true;
                // The index is used as given, so it must fall within AddressOptions. Choosing the
                // appended "-- Other --" entry clears the fields through GetAddressFromSelection.
                GetAddressFromSelection(AddressOptions[SelectedAddress]);
            }
        }

        void GetAddressFromSelection(string oneLineAddress)
        {
            // Any entry equal to the sentinel text, wherever it appears, clears all four lines for
            // manual entry.
            if (oneLineAddress == OtherAddressText)
            {
                Address1 = Address2 = Address3 = Address4 = "";
                return;
            }

            // The line is split on commas, each part is trimmed and mapped in order to at most
            // four fields. For example, "1 A Road, B Town" gives Address1 "1 A Road", Address2 "B
            // Town" and blank Address3 and Address4. Parts after the fourth are dropped.
            var addressParts = oneLineAddress.Split(',');
            Address1 = addressParts.Length > 0 ? addressParts[0].Trim() : "";
            Address2 = addressParts.Length > 1 ? addressParts[1].Trim() : "";
            Address3 = addressParts.Length > 2 ? addressParts[2].Trim() : "";
            Address4 = addressParts.Length > 3 ? addressParts[3].Trim() : "";
        }

        bool _showSavedAddress;
        public bool ShowSavedAddress
        {
            get => _showSavedAddress;
            set => SetProperty(ref _showSavedAddress, value);
        }

        string _savedAddressLabel;
        public string SavedAddressLabel
        {
            get => _savedAddressLabel;
            set => SetProperty(ref _savedAddressLabel, value);
        }

        public ICommand SavedAddressCommandYes
        {
            get
            {
                return new Command(async () =>
                                   {
                                       // Accepting clears ShowSavedAddress and shows the fields.
                                       // Both are conditions that StoreDetailsAndGoToPaymentPage
                                       // checks before allowing payment.
                                       ShowSavedAddress = false;
                                       Address1         = _appSettings.SavedAddress1;
                                       Address2         = _appSettings.SavedAddress2;
                                       Address3         = _appSettings.SavedAddress3;
                                       Address4         = _appSettings.SavedAddress4;
                                       Postcode         = _appSettings.SavedPostCode;
                                       ShowAddressPicker = false;
                                       ShowAddressFields = true;
                                   });
            }
        }

        public ICommand SavedAddressCommandNo
        {
            get
            {
                return new Command(async () =>
                                   {
                                       // Declining clears the address and postcode and switches to
                                       // the picker view, so checkout stays blocked until a lookup
                                       // or a selection shows the fields again.
                                       ShowSavedAddress = false;
                                       Address1 = "";
                                       Address2 = "";
                                       Address3 = "";
                                       Address4 = "";
                                       Postcode         = "";
                                       ShowAddressPicker = true;
                                       ShowAddressFields = false;
                                   });
            }
        }

        public string Address1
        {
            get => _address1;
            set => SetProperty(ref _address1, value);
        }

        public string ContactName
        {
            get => _contactName;
            set => SetProperty(ref _contactName, value);
        }

        public string Address2
        {
            get => _address2;
            set => SetProperty(ref _address2, value);
        }

        public string HomePhone
        {
            get => _homePhone;
            set => SetProperty(ref _homePhone, value);
        }

        public string MobilePhone
        {
            get => _mobilePhone;
            set => SetProperty(ref _mobilePhone, value);
        }

        public int DefaultSubstitutions
        {
            get => _defaultSubstitutions;
            set => SetProperty(ref _defaultSubstitutions, value);
        }

        public string DeliveryInformation
        {
            get => _deliveryInformation;
            set => SetProperty(ref _deliveryInformation, value);
        }

        public string Postcode
        {
            get => _postcode;
            // The postcode is stored in upper case, so the values saved to settings are upper case
            // too.
            set => SetProperty(ref _postcode, value.ToUpper());
        }

        public string Address4
        {
            get => _address4;
            set => SetProperty(ref _address4, value);
        }

        public string Address3
        {
            get => _address3;
            set => SetProperty(ref _address3, value);
        }
        public string VoucherCode
        {
            get => _voucherCode;
            // The voucher is stored in upper case. It is only sent when VoucherCodeIsVisible is
            // true.
            set => SetProperty(ref _voucherCode, value.ToUpper());
        }

        public bool VoucherCodeIsVisible
        {
            get => _voucherCodeIsVisible;
            set => SetProperty(ref _voucherCodeIsVisible, value);
        }

        private bool _loadingPaymentPage;
        public bool LoadingPaymentPage
        {
            get => _loadingPaymentPage;
            set => SetProperty(ref _loadingPaymentPage, value);
        }

        /// <summary>
        /// Always the negation of VoucherCodeIsVisible, and the attribute ties it to that property.
        /// </summary>
        [DependsUpon(nameof(VoucherCodeIsVisible))]
        public bool VoucherCodeIsNotVisible
        {
            get => !VoucherCodeIsVisible;
        }

        public ICommand CardPaymentCommand
        {
            get
            {
                return new Command(async () => {
                    // The flag is reset after the await on every normal return, including
                    // validation failures, which return early without throwing.
                    LoadingPaymentPage = true;
                    await StoreDetailsAndGoToPaymentPage(PaymentMethod.Card);
                    LoadingPaymentPage = false;
                });
            }
        }

        public ICommand PayPalPaymentCommand
        {
            get
            {
                return new Command(async () => {
                    LoadingPaymentPage = true;
                    await StoreDetailsAndGoToPaymentPage(PaymentMethod.PayPal);
                    LoadingPaymentPage = false;
                });
            }
        }

        public long OrderId { get; set; }
        public string OrderToken { get; set; }

        bool _checkoutInfluenceIsVisible;
        public bool CheckoutInfluenceIsVisible
        {
            get => _checkoutInfluenceIsVisible;
            set => SetProperty(ref _checkoutInfluenceIsVisible, value);
        }

        public double ProductImageHeight
        {
            // Fixed height, not derived from any product data.
            get { return 72; }
        }

        private ItemsObservableCollection<Product> _checkoutInfluenceProducts = new ItemsObservableCollection<Product>();

        public string OrderMessage { get; set; }
        /// <summary>
        /// Computed from a plain auto-property that raises no change notification, so it reflects
        /// OrderMessage only when it is read.
        /// </summary>
        public bool OrderMessageIsVisible { get { return !string.IsNullOrWhiteSpace(OrderMessage); } }

        /// <summary>
        /// Sentinel appended to picker options and recognised in GetAddressFromSelection.
        /// </summary>
        private const string OtherAddressText = "-- Other --";

        public void LoadStoredValues()
        {
            // Restore the mobile phone, contact name, last successfully supplied delivery address
            if (_appSettings.MobilePhone.Length > 3)
            {
                // Each stored value is restored only above a minimum length: phone longer than 3
                // characters, postcode longer than 5, contact name longer than 2. A five-character
                // postcode is therefore not restored.
                MobilePhone = _appSettings.MobilePhone;
            }

            if (_appSettings.Postcode.Length > 5)
            {
                Postcode = _appSettings.Postcode;
            }

            if (_appSettings.ContactName.Length > 2)
            {
                ContactName = _appSettings.ContactName;
            }

            // The saved address is offered only when its first line is longer than 2 characters
            // and the saved postcode matches the current one, ignoring case and spaces. For
            // example, "x y" matches "XY". A match leaves ShowSavedAddress true, which blocks
            // payment until the prompt is answered.
            if (_appSettings.SavedAddress1.Length > 2 && _appSettings.SavedPostCode.ToUpper().Replace(" ", "") == _appSettings.Postcode.ToUpper().Replace(" ", ""))
            {
                ShowSavedAddress = true;
                SavedAddressLabel = "Deliver to " + _appSettings.SavedAddress1 + "?";
            }
        }

        async Task StoreDetailsAndGoToPaymentPage(PaymentMethod paymentMethod)
        {
            // Payment needs a postcode, a first address line, visible address fields and no
            // pending saved-address prompt. Any failure gives the same single message.
            if (
                string.IsNullOrEmpty(Postcode)
                || string.IsNullOrEmpty(Address1)
                || ShowAddressFields == false
                || ShowSavedAddress
                )
            {
                await _alertController.ShowMessage("Please select your address.");
                return;
            }

            // At least one of the two phone numbers must be non-empty.
            if (string.IsNullOrEmpty(MobilePhone) && string.IsNullOrEmpty(HomePhone))
            {
                await _alertController.ShowMessage("Please enter your contact phone number.");
                return;
            }

            // Store contact name, mobile phone and address in the settings
            _appSettings.ContactName = ContactName;
            // Settings are written before the server call, so they persist even if the
            // confirmation is rejected.
            _appSettings.Postcode    = Postcode;
            _appSettings.MobilePhone = MobilePhone;

            // Mirroring the postcode into SavedPostCode makes the next LoadStoredValues call find
            // a match and offer this address again.
            _appSettings.SavedPostCode = Postcode;
            _appSettings.SavedAddress1 = Address1;
            _appSettings.SavedAddress2 = Address2;
            _appSettings.SavedAddress3 = Address3;
            _appSettings.SavedAddress4 = Address4;

            // The voucher is sent as an empty string while its field is hidden. The user token
            // comes from settings, not from this view model.
            var confirmResult = await _orderProvider.ConfirmOrderWithMessage(OrderId, OrderToken, _appSettings.Token, Address1, Address2, Address3, Address4, Postcode, DeliveryInformation, ContactName, MobilePhone, HomePhone, VoucherCodeIsVisible ? VoucherCode : "", DefaultSubstitutions);
            // Only the exact reply "OK" continues to payment. Any other reply is treated as a
            // message and shown to the user.
            if (confirmResult == "OK")
            {
                // Navigation is dispatched to the main thread. The factory picks the payment page
                // that matches the chosen PaymentMethod.
                Device.BeginInvokeOnMainThread(async () => {
                    await _navigationController.Navigation.PushAsync(new OrderPaymentPageFactory().GetDefault(paymentMethod));
                } );
            }
            else
            {   
                _alertController.ShowMessage(confirmResult);
            }
        }
    }
}

/*
 * Represents one item of a shop's delivery as both a SQLite row and a bindable view model. Stored
 * values sit behind SetProperty setters, while [Ignore] members are computed for display and kept
 * out of the table. Derived display values such as StatusIcon and NewTotalAmountDisplay are marked
 * as depending on the properties they read. User actions leave the model as messages through
 * MessagingHelper, carrying the item itself and its stock state.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.Data.Models
{
    public class DeliveryItemAndName : BaseViewModel
    {
        private string _itemName;
        private string _productImage;
        private decimal _quantity;
        private decimal _purchasedQuantity;
        private string _unit;
        private decimal? _newTotalAmount;
        private long _itemId;
        private decimal _maxNewTotalPrice;
        private bool _obtainTotalPrice;
        private bool _requireNewPrice;
        private string _quantityDisplay;
        private bool _confirmed;
        private bool _inStock = true;
        private string _substitutionName;
        private string _priceEntryMessage;
        private string _substitutionMessage;
        private string _outOfStockMessage;
        private string _headerMessage;
        private string _helpMessage;
        private decimal _maxSubstitutionPrice;

        public DeliveryItemAndName()
        {
            // Both commands are created once per instance and send the current InStock as text,
            // "True" or "False", so the receiver knows which state the item was in.
            EnterPriceCommand = new Command(() =>
            {
                MessagingHelper.Send(this, MessagingHelper.Message.EnterPrice, InStock.ToString());
            });

            OutOfStockCommand = new Command(() =>
            {
                MessagingHelper.Send(this, MessagingHelper.Message.OutOfStock, InStock.ToString());
            });
        }


        /// <summary>
        /// Row key assigned by SQLite on insert.
        /// </summary>
        [AutoIncrement, PrimaryKey] public int Id { get; set; }

        /// <summary>
        /// Links the item to its parent ShopDeliveryDetails row, paired with the ManyToOne property
        /// below.
        /// </summary>
        [ForeignKey(typeof(ShopDeliveryDetails))]
        public int ShopDeliveryDetailsId { get; set; }

        public string ItemName
        {
            get { return _itemName; }
            set { SetProperty(ref _itemName, value); }
        }

        public string ProductImage
        {
            get { return _productImage; }
            set { SetProperty(ref _productImage, value); }
        }


        [DependsUpon(nameof(ProductImage))]
        [Ignore]
        public Uri ProductImageUri
        {
            get
            {
                // A null, empty or relative image string makes the Uri constructor throw, which
                // falls back to a fixed placeholder image.
                try
                {
                    return new Uri($"{ProductImage}");
                }
                catch
                {
                    return new Uri("http://assets.shop.example/cdn/products/Not Available.gif");
                }
            }
        }

        [Ignore]
        public ICommand ProductImageCommand => new Command(() =>
        {
            MessagingHelper.Send(this, MessagingHelper.Message.ZoomProductImage, ProductImage);
        });

        [Ignore]
        [DependsUpon(nameof(InStock))]
        [DependsUpon(nameof(Confirmed))]
        public string StatusIcon
        {
            get
            {
                // Out of stock wins over Confirmed: a missing item shows the cross either way,
                // while an in-stock item shows a tick only once confirmed and otherwise no icon.
                if (!InStock)
                {
                    return "cross32.png";
                }

                return Confirmed ? "tick32.png" : "";
            }
        }


        /// <summary>
        /// Confirmed rows fade to half opacity and, below, get a semi-transparent black ARGB
        /// background; other rows stay opaque and transparent.
        /// </summary>
        [Ignore]
        [DependsUpon(nameof(Confirmed))]
        public float RowOpacity =>
           Confirmed ? (float)0.5 : 1;

        [Ignore]
        [DependsUpon(nameof(Confirmed))]
        public string RowBackground =>
           Confirmed ? "#77000000" : $"Transparent";


        /// <summary>
        /// The label names the action that flips the state, so it reads the opposite of the current
        /// InStock.
        /// </summary>
        [Ignore]
        [DependsUpon(nameof(InStock))]

        public string OutOfStockLabel => _inStock ? "SET OUT OF STOCK" : "SET TO IN STOCK";

        /// <summary>
        /// Navigation back to the parent, resolved through ShopDeliveryDetailsId.
        /// </summary>
        [ManyToOne]
        public ShopDeliveryDetails ShopDeliveryDetails { get; set; }

        public decimal Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value); }
        }

        public decimal PurchasedQuantity
        {
            get { return _purchasedQuantity; }
            set { SetProperty(ref _purchasedQuantity, value); }
        }

        public bool Confirmed
        {
            get { return _confirmed; }
            set { SetProperty(ref _confirmed, value); }
        }

        public string QuantityDisplay
        {
            get { return _quantityDisplay; }
            set { SetProperty(ref _quantityDisplay, value); }
        }

        public string Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }

        public decimal? NewTotalAmount {
            get { return _newTotalAmount; }
            set
            {
                // Setting any non-null amount also marks the item confirmed; setting null leaves
                // Confirmed as it was.
                SetProperty(ref _newTotalAmount, value);

                if (_newTotalAmount != null)
                    Confirmed = true;

            }

        }

        /// <summary>
        /// Out of stock overrides everything; otherwise the substitution and total parts are
        /// joined, e.g. SubstitutiionName "Oat milk" with 3.5 gives "SUBSTITUTION: Oat milk. Total:
        /// £3.50", and with neither set the result is empty.
        /// </summary>
        [DependsUpon(nameof(SubstitutiionName))]
        [DependsUpon(nameof(InStock))]
        [Ignore]
        [DependsUpon(nameof(NewTotalAmount))]
        public string NewTotalAmountDisplay
        {
            get
            {
                if (!_inStock)
                {
                    return $"Not in stock";
                }

                return (!string.IsNullOrEmpty(SubstitutiionName) ? $"SUBSTITUTION: {SubstitutiionName}. " : "") +
                       (_newTotalAmount != null ? $"Total: £{_newTotalAmount:0.00}" : "");

            }
        }

        public bool InStock
        {
            get { return _inStock; }
            set { SetProperty(ref _inStock, value); }
        }

        public string SubstitutiionName
        {
            get { return _substitutionName; }
            set { SetProperty(ref _substitutionName, value); }
        }

        /// <summary>
        /// Set in the constructor; [Ignore] keeps both commands out of the table.
        /// </summary>
        [Ignore]
        public ICommand OutOfStockCommand { get; set; }

        [Ignore]
        public ICommand EnterPriceCommand { get; set; }

        public long ItemID
        {
            get { return _itemId; }
            set { SetProperty(ref _itemId, value); }
        }

        public decimal MaxNewTotalPrice
        {
            get { return _maxNewTotalPrice; }
            set { SetProperty(ref _maxNewTotalPrice, value); }
        }

        public decimal MaxSubstitutionPrice
        {
            get { return _maxSubstitutionPrice; }
            set { SetProperty(ref _maxSubstitutionPrice, value); }
        }

        /// <summary>
        /// ObtainTotalPrice and RequireNewPrice are plain stored flags; nothing in this class reads
        /// them.
        /// </summary>
        public bool ObtainTotalPrice
        {
            get { return _obtainTotalPrice; }
            set { SetProperty(ref _obtainTotalPrice, value); }
        }

        public bool RequireNewPrice
        {
            get { return _requireNewPrice; }
            set { SetProperty(ref _requireNewPrice, value); }
        }

        /// <summary>
        /// The message properties are stored per item with the row and are not derived from other
        /// fields.
        /// </summary>
        public string PriceEntryMessage
        {
            get { return _priceEntryMessage; }
            set { SetProperty(ref _priceEntryMessage, value); }
        }

        public string SubstitutionMessage
        {
            get { return _substitutionMessage; }
            set { SetProperty(ref _substitutionMessage, value); }
        }

        public string OutOfStockMessage
        {
            get { return _outOfStockMessage; }
            set { SetProperty(ref _outOfStockMessage, value); }
        }

        public string HeaderMessage
        {
            get { return _headerMessage; }
            set { SetProperty(ref _headerMessage, value); }
        }

        public string HelpMessage
        {
            get { return _helpMessage; }
            set { SetProperty(ref _helpMessage, value); }
        }
    }
}

using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using IxriLia.App.Base;

namespace IxriLia.App.Data.Models
{
    public class DeliveryDetails : BaseViewModel
    {
        private string _deliveryAddress;
        private string _deliveryPhone;
        private string _deliveryPhoneLink;
        private string _navigateLink;
        private long _orderId;
        private string _publicPin;
        private List<ShopDeliveryDetails> _shopOrderDetails;
        private string _label;
        private string _deliverBy;
        private string _name;
        private decimal _longitude;
        private decimal _latitude;
        private string _notes;
        private string _detail;
        private bool _requireReceipt;
        private string _correctPin;
        private bool _allowCancel = false;
        private string _ourPhone;
        private bool _receiptCompulsory;
        private DateTime _deliveredUtc;
        private string _receiptFilenames;
        private string _receiptFilename;
        private bool _uploadMultipleReceipts;
        private string _deliveryNotes;
        private string _notes1;
        private string _notes2;
        private string _notes3;
        private string _notes4;
        private string _notes5;
        private bool _deliverToCustomerIsVisible;
        private string _backgroundColor;
        private string _orderItemsWarning;

        [PrimaryKey]
        public long OrderId { get => _orderId; set => SetProperty(ref _orderId, value); }

        /// <summary>
        /// Summary – if there is one shop it will show a warning, with orange background -  “Delivery for customer from  <xxx>”, 
        /// if there is more than one shop it will show the warning but in red and read “Delivery for customer from multiple stores”.
        /// This warning shows on both the delivery page and the receipt section.
        /// </summary>
        public string OrderItemsWarning { get => _orderItemsWarning; set => SetProperty(ref _orderItemsWarning, value); }

        /// <summary>
        /// Display this orders order items background colour.  Gray if marked for delivery. 
        /// </summary>
        public string BackgroundColor { get => _backgroundColor; set => SetProperty(ref _backgroundColor, value); }

        /// <summary>
        /// Display this order's Deliver To and Deliver Phone and all order items background colour.  Gray if marked for delivery. 
        /// </summary>
        public bool DeliverToCustomerIsVisible { get => _deliverToCustomerIsVisible; set => SetProperty(ref _deliverToCustomerIsVisible, value); }

        /// <summary>
        /// Associated store order notes
        /// </summary>
        public string Notes1 { get => _notes1; set => SetProperty(ref _notes1, value); }

        /// <summary>
        /// Associated store order notes
        /// </summary>
        public string Notes2 { get => _notes2; set => SetProperty(ref _notes2, value); }

        /// <summary>
        /// Associated store order notes
        /// </summary>
        public string Notes3 { get => _notes3; set => SetProperty(ref _notes3, value); }

        /// <summary>
        /// Associated store order notes
        /// </summary>
        public string Notes4 { get => _notes4; set => SetProperty(ref _notes4, value); }

        /// <summary>
        /// Associated store order notes
        /// </summary>
        public string Notes5 { get => _notes5; set => SetProperty(ref _notes5, value); }

        /// <summary>
        /// Notes entered by the delivery person when the delivery is made
        /// </summary>
        public string DeliveryNotes { get => _deliveryNotes; set => SetProperty(ref _deliveryNotes, value); }

        /// <summary>
        /// Label assigned to this delivery for reference.
        /// </summary>
        public string Label { get => _label; set => SetProperty(ref _label, value); }

        /// <summary>
        /// Address to deliver to.
        /// </summary>
        public string DeliveryAddress { get => _deliveryAddress; set => SetProperty(ref _deliveryAddress, value); }

        /// <summary>
        /// Phone number of the person to deliver to
        /// </summary>
        public string DeliveryPhone { get => _deliveryPhone; set => SetProperty(ref _deliveryPhone, value); }

        /// <summary>
        /// Click to call customer number uri
        /// </summary>
        public string DeliveryPhoneLink { get => _deliveryPhoneLink; set => SetProperty(ref _deliveryPhoneLink, value); }

        /// <summary>
        /// Number for use by delivery person to call us.
        /// Stored and transmitted in delivery
        /// </summary>
        public string OurPhone { get => _ourPhone; set => SetProperty(ref _ourPhone, value); }

        /// <summary>
        /// Navigation uri (using 3rd party app to navigate to delivery
        /// location should be determined by installed apps
        /// ie: google maps, waze etc.
        /// </summary>
        public string NavigateLink { get => _navigateLink; set => SetProperty(ref _navigateLink, value); }

        /// <summary>
        /// The delivery pin with its hidden digits shown as _; a pin entered offline must match it
        /// </summary>
        public string PublicPin { get => _publicPin; set => SetProperty(ref _publicPin, value); }

        /// <summary>
        /// The pin a delivery person has to enter to verify delivery
        /// </summary>
        public string CorrectPin { get => _correctPin; set => SetProperty(ref _correctPin, value); }

        /// <summary>
        /// Time delivery was made.
        /// </summary>
        public DateTime DeliveredUtc { get => _deliveredUtc; set => SetProperty(ref _deliveredUtc, value); }

        /// <summary>
        /// Set to true to allow delivery to cancel their delivery
        /// </summary>
        public bool AllowCancel
        {
            get => _allowCancel;
            set => SetProperty(ref _allowCancel, value);
        }

        /// <summary>
        /// The shop orders that are part of this delivery
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ShopDeliveryDetails> ShopOrderDetails { get => _shopOrderDetails; set => SetProperty(ref _shopOrderDetails, value); }

        /// <summary>
        /// By default Customer, but can be admin or shop invited by the customer
        /// </summary>
        public string DeliverBy { get => _deliverBy; set => SetProperty(ref _deliverBy, value); }

        /// <summary>
        /// Display name of the person to deliver to
        /// </summary>
        public string Name { get => _name; set => SetProperty(ref _name, value); }


        /// <summary>
        /// Delivery location latitude
        /// </summary>
        public decimal Latitude { get => _latitude; set => SetProperty(ref _latitude, value); }

        /// <summary>
        /// Delivery location longitude
        /// </summary>
        public decimal Longitude { get => _longitude; set => SetProperty(ref _longitude, value); }

        /// <summary>
        /// Main Display message from API (and failed register from app)
        /// </summary>
        public string Notes { get => _notes; set => SetProperty(ref _notes, value); }

        /// <summary>
        /// Extra Display message from API
        /// </summary>
        public string Detail { get => _detail; set => SetProperty(ref _detail, value); }

        /// <summary>
        /// Is upload of a receipt needed or optional
        /// ie: pharmacy, customer paid online with receipt
        /// </summary>
        public bool RequireReceipt
        {
            get => _requireReceipt;
            set => SetProperty(ref _requireReceipt, value);
        }

        /// <summary>
        /// Camera enabled if any shops ReceiptCompulsory is true or no shops exist for delivery
        /// </summary>
        public bool ReceiptCompulsory
        {
            get => _receiptCompulsory;
            set => SetProperty(ref _receiptCompulsory, value);
        }

        /// <summary>
        /// Semicolon-separated filenames of all receipts
        /// </summary>
        public string ReceiptFilenames { get => _receiptFilenames; set => SetProperty(ref _receiptFilenames, value); }

        /// <summary>
        /// Only the last receipt uploaded for use as a thumbnail if required
        /// </summary>
        public string ReceiptFilename { get => _receiptFilename; set => SetProperty(ref _receiptFilename, value); }

        /// <summary>
        /// Allow multiple receipt uploads or prevent further uploads if true
        /// </summary>
        public bool UploadMultipleReceipts { get => _uploadMultipleReceipts; set => SetProperty(ref _uploadMultipleReceipts, value); }

    }
}

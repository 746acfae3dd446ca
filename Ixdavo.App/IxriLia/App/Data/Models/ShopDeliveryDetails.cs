/*
 * Represents one shop's part of a delivery as a SQLite row and bindable view model that owns its
 * list of DeliveryItemAndName rows. The constructor wires two commands: one posts a
 * DeliveryDetails message, the other opens the map app at the shop. Visibility flags for the map
 * button and the item view come from the coordinates and the item list.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IxriLia.App.Base;
using IxriLia.App.Data.Helpers;
using IxriLia.App.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.Data.Models
{
    public class ShopDeliveryDetails : BaseViewModel
    {
        private string _navigateLink;
        private long _orderId;
        private List<DeliveryItemAndName> _orderItems;
        private string _shopAddress;
        private int _shopId;
        private string _shopName;
        private string _shopDetail;
        private string _shopTitle;
        private decimal _shopLatitude;
        private decimal _shopLongitude;


        public ShopDeliveryDetails()
        {
            // Sends the whole object with an empty payload; the receiver reads what it needs from
            // it.
            ShopCommand = new Command(() =>
            {
                MessagingHelper.Send(this, MessagingHelper.Message.DeliveryDetails, "");
            });

            NavigateToShopAddressCommand = new Command(() =>
            {
                // The address fills both Name and Vicinity, and the coordinates are read when the
                // command runs, not when it is built.
                MapsHelper.LaunchMapApp(new Place
                {
                    Name = ShopAddress,
                    Vicinity = ShopAddress,
                    Latitude = ShopLatitude,
                    Longitude = ShopLongitude
                });
            });
        }


        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Ties this row to its DeliveryDetails parent by order id.
        /// </summary>
        [ForeignKey(typeof(DeliveryDetails))]
        public long OrderId
        {
            get { return _orderId; }
            set { SetProperty(ref _orderId, value); }
        }

        public int ShopId
        {
            get { return _shopId; }
            set { SetProperty(ref _shopId, value); }
        }

        public string NavigateLink
        {
            get { return _navigateLink; }
            set { SetProperty(ref _navigateLink, value); }
        }

        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions insert, read and delete the items
        /// together with this row when its with-children calls are used.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<DeliveryItemAndName> OrderItems
        {
            get { return _orderItems; }
            set { SetProperty(ref _orderItems, value); }
        }

        public string ShopAddress
        {
            get { return _shopAddress; }
            set { SetProperty(ref _shopAddress, value); }
        }

        public string ShopDetail
        {
            get { return _shopDetail; }
            set { SetProperty(ref _shopDetail, value); }
        }

        public string ShopTitle
        {
            get { return _shopTitle; }
            set { SetProperty(ref _shopTitle, value); }
        }

        public string ShopName
        {
            get { return _shopName; }
            set { SetProperty(ref _shopName, value); }
        }

        [ManyToOne]
        public DeliveryDetails DeliveryDetails { get; set; }

        [Ignore]
        public ICommand ShopCommand { get; set; }

        [Ignore]
        public ICommand NavigateToShopAddressCommand { get; set; }

        [Ignore]
        public bool NavigateToShopAddressIsVisible
        {
            // Hidden only when both coordinates are exactly zero; a shop on the equator or the
            // prime meridian still shows the button.
            get
            {
                return ShopLatitude != 0 || ShopLongitude != 0;
            }
        }

        /// <summary>
        /// OrderItems must be set before this is read, since Any on a null list throws.
        /// </summary>
        [Ignore]
        [DependsUpon(nameof(OrderItems))]
        public bool ViewItemsIsVisible => OrderItems.Any();

        public decimal ShopLatitude
        {
            get { return _shopLatitude; }
            set { SetProperty(ref _shopLatitude, value); }
        }

        public decimal ShopLongitude
        {
            get { return _shopLongitude; }
            set { SetProperty(ref _shopLongitude, value); }
        }
    }
}

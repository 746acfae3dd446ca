/*
 * Client-side wrappers for the driver delivery REST API, plus the data shapes it exchanges.
 * DriverServiceClient turns each call into a relative request on one shared RestService. Nine
 * calls are GETs that carry the URL-encoded token and plain numbers in the query string.
 * Completing a delivery instead POSTs an anonymous object. Coordinates are formatted through
 * FormattableString.Invariant, so doubles always use '.' as the decimal separator. The remaining
 * classes are property bags whose DataMember-marked properties sit over private backing fields:
 * invites, invite details that extend invites with map and shop data, order items, shop order
 * details and two small responses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web;
using Ixdavo.App.Data.Services;

namespace DriverService
{
    /// <summary>
    /// Holds no state besides the shared RestService. Each method builds one request, awaits it and
    /// returns the result, so calls may be made in any order and this class keeps nothing between
    /// them.
    /// </summary>
    public class DriverServiceClient
    {
        /// <summary>
        /// One RestService per client object, created with the controller prefix, so each method
        /// names only its action and query.
        /// </summary>
        private readonly RestService _client =
            new RestService("api/DriverService/");

        /// <summary>
        /// Accepts the order identified by orderid for the driver holding token. The value handed
        /// to GetAsync with the path is a fresh, empty InviteResponse rather than null.
        /// </summary>
        public async System.Threading.Tasks.Task<InviteResponse> AcceptDeliveryWithMessageAsync(
            string token,
            long orderid)
        {
            // The token is URL-encoded because it may hold reserved characters: "a+b&c" becomes
            // "a%2bb%26c", so its '+' is not read as a space and its '&' does not start a new
            // parameter. The long orderid needs no encoding because it formats as digits with an
            // optional minus sign.
            return await _client.GetAsync($"AcceptDeliveryWithMessage?token={HttpUtility.UrlEncode(token)}&orderid={orderid}", new InviteResponse());
        }

        public async System.Threading.Tasks.Task<bool> CancelDeliveryAsync(string token, long orderid)
        {
            // Uses the same token and orderid query as accepting, but returns a bare bool. The
            // false passed here is the same value every bool call in this client hands over with
            // its path.
            return await _client.GetAsync($"CancelDelivery?token={HttpUtility.UrlEncode(token)}&orderid={orderid}", false);
        }

        /// <summary>
        /// The only POST in this client. The six values travel in a body object whose member names
        /// come from the parameter names, so renaming a parameter renames the field that is sent.
        /// Because they sit in the body, pin and changes need no URL encoding.
        /// </summary>
        public async System.Threading.Tasks.Task<CompleteOrderResponse> CompleteDeliveryWithTimespanAsync(
            string token,
            long orderid,
            string pin,
            TimeSpan deliveredTimeSpan,
            string changes,
            string appInfo)
        {
            // TimeSpan.ToString() uses the constant format [-][d.]hh:mm:ss[.fffffff], so the
            // server gets a culture-independent string: 1 h 5 min 30 s goes out as "01:05:30", and
            // 26 h as "1.02:00:00". The trailing null takes the third position of PostAsync, where
            // other calls pass their default result.
            return
                await _client.PostAsync<CompleteOrderResponse>("CompleteDeliveryWithTimespan",
                    new
                    {
                        token,
                        orderid,
                        pin,
                        deliveredTimeSpan = deliveredTimeSpan.ToString(),
                        changes,
                        appInfo
                    }, null);
        }

        /// <summary>
        /// Fetches every delivery assigned to the token's driver in one response. The type argument
        /// is written out explicitly, and its default value accompanies the path.
        /// </summary>
        public async System.Threading.Tasks.Task<IxriLia.App.Data.Models.AllDeliveryDetails> GetAllAssignedDeliveryDetailsAsync(string token)
        {
            return await _client.GetAsync<IxriLia.App.Data.Models.AllDeliveryDetails>("AllAssignedDeliveryDetails?token=" + HttpUtility.UrlEncode(token),
                default(IxriLia.App.Data.Models.AllDeliveryDetails));
        }


        /// <summary>
        /// Lists invites near the given position. Without Invariant, a device whose culture uses a
        /// decimal comma would format latitude 51.5 as "51,5". Unlike GetInviteDetailsAsync, the
        /// value passed here is default(List&lt;DeliveryInvite&gt;), which is null, not an empty
        /// list.
        /// </summary>
        public async System.Threading.Tasks.Task<List<DeliveryInvite>> GetDeliveryInvitesAsync(
            string token,
            double latitude,
            double longitude)
        {
            return
                await
                    _client.GetAsync(FormattableString.Invariant($"DeliveryInvites?token={HttpUtility.UrlEncode(token)}&latitude={latitude}&longitude={longitude}"),
                        default(List<DeliveryInvite>));
        }

        /// <summary>
        /// Reuses the invariant coordinate formatting and adds orderid. Invariant affects only the
        /// numeric holes. The token is encoded first and then inserted unchanged as a string.
        /// </summary>
        public async System.Threading.Tasks.Task<DeliveryInviteDetails> GetInviteDetailsAsync
            (string token, long orderid, double latitude, double longitude)
        {
            return await _client.GetAsync(FormattableString.Invariant($"InviteDetails?token={HttpUtility.UrlEncode(token)}&orderid={orderid}&latitude={latitude}&longitude={longitude}"),
                new DeliveryInviteDetails());
        }

        /// <summary>
        /// Reports receipt of an invite. It takes inviteid, not orderid, which matches
        /// DeliveryInvite.Driverinviteid in type only.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InviteReceivedAsync(string token, long inviteid)
        {
            return await _client.GetAsync($"InviteReceived?token={HttpUtility.UrlEncode(token)}&inviteid={inviteid}", false);
        }

        /// <summary>
        /// Builds its query by concatenation and encodes all three strings, because deviceid and
        /// info are free text. For example, info "v2 &amp; test" is sent as "v2+%26+test", which
        /// keeps the '&amp;' inside the value.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PhoneHomeAsync(string token, string deviceid, string info)
        {
            return await _client.GetAsync("PhoneHome?token=" + HttpUtility.UrlEncode(token) + "&deviceid=" + HttpUtility.UrlEncode(deviceid) + "&info=" + HttpUtility.UrlEncode(info), false);
        }

        /// <summary>
        /// A null accuracy or heading interpolates as an empty string, so the query ends
        /// "&amp;accuracy=&amp;heading=" and both keys are still present. A value such as 12.5 is
        /// written invariantly as "12.5".
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReceiveLocationAsync(string token, double latitude, double longitude, double? accuracy, double? heading)
        {
            return
                await
                    _client.GetAsync(FormattableString.Invariant($"ReceiveLocation?token={HttpUtility.UrlEncode(token)}&latitude={latitude}&longitude={longitude}&accuracy={accuracy}&heading={heading}"),
                        false);
        }

        /// <summary>
        /// Declines the order with three integer choices. All three keys are sent even when a
        /// choice is zero, and this method attaches no meaning to the numbers.
        /// </summary>
        public async System.Threading.Tasks.Task<InviteResponse> RejectDeliveryChoiceAsync(
            string token,
            long orderid,
            int choice1,
            int choice2,
            int choice3)
        {
            return
                await _client.GetAsync($"RejectDeliveryChoice?token={HttpUtility.UrlEncode(token)}&orderid={orderid}&choice1={choice1}&choice2={choice2}&choice3={choice3}", new InviteResponse());

        }
    }

    /// <summary>
    /// One order line as the driver sees it: identifiers, display names and messages, quantity with
    /// its display text and unit, and price limits and flags. It implements no change notification,
    /// so setting a property raises no event.
    /// </summary>
    public class OrderItemAndName
    {
        
        private string HeaderMessageField;
        
        private string HelpMessageField;
        
        private long ItemIDField;
        
        private string ItemNameField;
        
        private string ItemNameLongField;
        
        /// <summary>
        /// Money values in this class are decimal, so an amount such as 0.10 is held exactly rather
        /// than as a binary fraction.
        /// </summary>
        private decimal MaxNewTotalPriceField;
        
        private decimal MaxSubstitutionPriceField;
        
        /// <summary>
        /// This flag and RequireNewPrice are independent, and both start false on a new instance.
        /// </summary>
        private bool ObtainTotalPriceField;
        
        private string OutOfStockMessageField;
        
        private string PriceEntryMessageField;
        
        /// <summary>
        /// ProductId and ItemID are separate longs, and Productname and ItemName are separate
        /// strings; setting one never changes the other.
        /// </summary>
        private long ProductIdField;
        
        private string ProductImageField;
        
        private string ProductnameField;
        
        /// <summary>
        /// Quantity is decimal, so fractional amounts fit. QuantityDisplay is a separate string
        /// that is not derived from it here, so the two can disagree if only one is set.
        /// </summary>
        private decimal QuantityField;
        
        private string QuantityDisplayField;
        
        private bool RequireNewPriceField;
        
        private string SubstitutionMessageField;
        
        /// <summary>
        /// A ratio held as decimal. This class does no arithmetic with it or with
        /// MaxSubstitutionPrice.
        /// </summary>
        private decimal SubstitutionSurchargeRatioField;
        
        private string UnitField;

        /// <summary>
        /// This property and every one below it pass straight through to a backing field without
        /// validation, so null strings and zero or negative numbers are stored as given.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HeaderMessage
        {
            get
            {
                return this.HeaderMessageField;
            }
            set
            {
                this.HeaderMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HelpMessage
        {
            get
            {
                return this.HelpMessageField;
            }
            set
            {
                this.HelpMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ItemID
        {
            get
            {
                return this.ItemIDField;
            }
            set
            {
                this.ItemIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ItemName
        {
            get
            {
                return this.ItemNameField;
            }
            set
            {
                this.ItemNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ItemNameLong
        {
            get
            {
                return this.ItemNameLongField;
            }
            set
            {
                this.ItemNameLongField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal MaxNewTotalPrice
        {
            get
            {
                return this.MaxNewTotalPriceField;
            }
            set
            {
                this.MaxNewTotalPriceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal MaxSubstitutionPrice
        {
            get
            {
                return this.MaxSubstitutionPriceField;
            }
            set
            {
                this.MaxSubstitutionPriceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ObtainTotalPrice
        {
            get
            {
                return this.ObtainTotalPriceField;
            }
            set
            {
                this.ObtainTotalPriceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OutOfStockMessage
        {
            get
            {
                return this.OutOfStockMessageField;
            }
            set
            {
                this.OutOfStockMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PriceEntryMessage
        {
            get
            {
                return this.PriceEntryMessageField;
            }
            set
            {
                this.PriceEntryMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ProductId
        {
            get
            {
                return this.ProductIdField;
            }
            set
            {
                this.ProductIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductImage
        {
            get
            {
                return this.ProductImageField;
            }
            set
            {
                this.ProductImageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Productname
        {
            get
            {
                return this.ProductnameField;
            }
            set
            {
                this.ProductnameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Quantity
        {
            get
            {
                return this.QuantityField;
            }
            set
            {
                this.QuantityField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string QuantityDisplay
        {
            get
            {
                return this.QuantityDisplayField;
            }
            set
            {
                this.QuantityDisplayField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool RequireNewPrice
        {
            get
            {
                return this.RequireNewPriceField;
            }
            set
            {
                this.RequireNewPriceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubstitutionMessage
        {
            get
            {
                return this.SubstitutionMessageField;
            }
            set
            {
                this.SubstitutionMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SubstitutionSurchargeRatio
        {
            get
            {
                return this.SubstitutionSurchargeRatioField;
            }
            set
            {
                this.SubstitutionSurchargeRatioField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Unit
        {
            get
            {
                return this.UnitField;
            }
            set
            {
                this.UnitField = value;
            }
        }

    }

    /// <summary>
    /// One invite offered to a driver. GetDeliveryInvitesAsync returns a list of this type, and
    /// DeliveryInviteDetails builds on it.
    /// </summary>
    public class DeliveryInvite
    {
        
        private string DeliverByField;
        
        /// <summary>
        /// Stored as received; this class does no time-zone conversion.
        /// </summary>
        private System.DateTime DeliveryDateField;
        
        private string DetailField;
        
        /// <summary>
        /// Distance is text rather than a number, so it cannot be compared or sorted numerically
        /// without parsing.
        /// </summary>
        private string DistanceField;
        
        /// <summary>
        /// The client methods take orderid for accept, cancel, reject and details, and an inviteid
        /// only for InviteReceivedAsync.
        /// </summary>
        private long DriverinviteidField;
        
        private InviteType InviteTypeField;
        
        private string LabelField;
        
        private long OrderIDField;
        
        private OrderStatus OrderStatusField;
        
        private bool OrderTakenField;
        
        /// <summary>
        /// The numeric pay amount. DeliveryInviteDetails adds a separate text Pay that is not
        /// computed from it.
        /// </summary>
        private decimal PayamountField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeliverBy
        {
            get
            {
                return this.DeliverByField;
            }
            set
            {
                this.DeliverByField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DeliveryDate
        {
            get
            {
                return this.DeliveryDateField;
            }
            set
            {
                this.DeliveryDateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Detail
        {
            get
            {
                return this.DetailField;
            }
            set
            {
                this.DetailField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Distance
        {
            get
            {
                return this.DistanceField;
            }
            set
            {
                this.DistanceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Driverinviteid
        {
            get
            {
                return this.DriverinviteidField;
            }
            set
            {
                this.DriverinviteidField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public InviteType InviteType
        {
            get
            {
                return this.InviteTypeField;
            }
            set
            {
                this.InviteTypeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Label
        {
            get
            {
                return this.LabelField;
            }
            set
            {
                this.LabelField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long OrderID
        {
            get
            {
                return this.OrderIDField;
            }
            set
            {
                this.OrderIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public OrderStatus OrderStatus
        {
            get
            {
                return this.OrderStatusField;
            }
            set
            {
                this.OrderStatusField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool OrderTaken
        {
            get
            {
                return this.OrderTakenField;
            }
            set
            {
                this.OrderTakenField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Payamount
        {
            get
            {
                return this.PayamountField;
            }
            set
            {
                this.PayamountField = value;
            }
        }

    }

    /// <summary>
    /// Extends DeliveryInvite, so a details response carries every invite member plus the item
    /// count, notes, colour and two coordinate pairs. The fresh instance given to
    /// GetInviteDetailsAsync starts with null strings, zero numbers and MapIsVisible false.
    /// </summary>
    public class DeliveryInviteDetails : DeliveryInvite
    {
        
        private string BackgroundColorField;
        
        private string DirectionField;
        
        private int ItemsField;
        
        /// <summary>
        /// Latitude/Longitude and ShopLatitude/ShopLongitude are two separate positions held as
        /// double. ShopOrderDetails stores its shop coordinates as decimal, so moving values
        /// between the two types needs an explicit cast.
        /// </summary>
        private double LatitudeField;
        
        private double LongitudeField;
        
        private bool MapIsVisibleField;
        
        private string NotesField;
        
        /// <summary>
        /// Text pay, held alongside the inherited numeric Payamount; setting one leaves the other
        /// unchanged.
        /// </summary>
        private string PayField;
        
        private double ShopLatitudeField;
        
        private double ShopLongitudeField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BackgroundColor
        {
            get
            {
                return this.BackgroundColorField;
            }
            set
            {
                this.BackgroundColorField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Direction
        {
            get
            {
                return this.DirectionField;
            }
            set
            {
                this.DirectionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Items
        {
            get
            {
                return this.ItemsField;
            }
            set
            {
                this.ItemsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Latitude
        {
            get
            {
                return this.LatitudeField;
            }
            set
            {
                this.LatitudeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Longitude
        {
            get
            {
                return this.LongitudeField;
            }
            set
            {
                this.LongitudeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool MapIsVisible
        {
            get
            {
                return this.MapIsVisibleField;
            }
            set
            {
                this.MapIsVisibleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Notes
        {
            get
            {
                return this.NotesField;
            }
            set
            {
                this.NotesField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Pay
        {
            get
            {
                return this.PayField;
            }
            set
            {
                this.PayField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ShopLatitude
        {
            get
            {
                return this.ShopLatitudeField;
            }
            set
            {
                this.ShopLatitudeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ShopLongitude
        {
            get
            {
                return this.ShopLongitudeField;
            }
            set
            {
                this.ShopLongitudeField = value;
            }
        }

    }

    /// <summary>
    /// Result of CompleteDeliveryWithTimespanAsync. Valid is false on a new instance until a
    /// response sets it.
    /// </summary>
    public class CompleteOrderResponse
    {
        public bool Valid { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Returned by both accepting and rejecting. It holds only a message, with no separate success
    /// flag.
    /// </summary>
    public class InviteResponse
    {
        public string Message { get; set; }
    }

 
    /// <summary>
    /// Groups a shop's identity, address, position and navigation text with the order lines to
    /// collect there. Adding or removing items in OrderItems raises CollectionChanged. Replacing
    /// the collection through the setter raises nothing, and a new instance has OrderItems null.
    /// </summary>
    public class ShopOrderDetails
    {
        
        private string NavigateLinkField;
        
        private System.Collections.ObjectModel.ObservableCollection<OrderItemAndName> OrderItemsField;
        
        private string ShopAddressField;
        
        private string ShopDetailField;
        
        private int ShopIdField;
        
        /// <summary>
        /// decimal here, unlike the double shop coordinates of DeliveryInviteDetails.
        /// </summary>
        private decimal ShopLatitudeField;
        
        private decimal ShopLongitudeField;
        
        private string ShopNameField;
        
        private string ShopTitleField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NavigateLink
        {
            get
            {
                return this.NavigateLinkField;
            }
            set
            {
                this.NavigateLinkField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<OrderItemAndName> OrderItems
        {
            get
            {
                return this.OrderItemsField;
            }
            set
            {
                this.OrderItemsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ShopAddress
        {
            get
            {
                return this.ShopAddressField;
            }
            set
            {
                this.ShopAddressField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ShopDetail
        {
            get
            {
                return this.ShopDetailField;
            }
            set
            {
                this.ShopDetailField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ShopId
        {
            get
            {
                return this.ShopIdField;
            }
            set
            {
                this.ShopIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ShopLatitude
        {
            get
            {
                return this.ShopLatitudeField;
            }
            set
            {
                this.ShopLatitudeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal ShopLongitude
        {
            get
            {
                return this.ShopLongitudeField;
            }
            set
            {
                this.ShopLongitudeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ShopName
        {
            get
            {
                return this.ShopNameField;
            }
            set
            {
                this.ShopNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ShopTitle
        {
            get
            {
                return this.ShopTitleField;
            }
            set
            {
                this.ShopTitleField = value;
            }
        }
    }

    public class AssignedDelivery
    {

    }
}

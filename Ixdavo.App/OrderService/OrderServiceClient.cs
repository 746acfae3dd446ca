using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Web;
using Ixdavo.App.Data.Services;

namespace OrderService
{
    public class OrderServiceClient
    {
        private readonly RestService _client =
            new RestService("api/OrderService/");

        public async Task<string> ConfirmOrderAsync(
            long orderId,
            string orderToken,
            string userToken,
            string address1,
            string address2,
            string address3,
            string address4,
            string postcode,
            string deliveryInfo,
            string contactName,
            string mobilePhone,
            string homePhone,
            string voucherCode,
            int substitutionOption)
        {
            return await _client.PostAsync("ConfirmOrder",
                new
                {
                    orderId,
                    orderToken,
                    userToken,
                    address1,
                    address2,
                    address3,
                    address4,
                    postcode,
                    deliveryInfo,
                    contactName,
                    mobilePhone,
                    homePhone,
                    voucherCode,
                    substitutionOption
                }, "Sorry there was a problem.");
        }

        public async Task<ObservableCollection<TrackingResult.MapPin>> GetAreaPinsAsync(
            double latitude,
            double longitude,
            double radiuskm)
        {
            return
                await _client.GetAsync(FormattableString.Invariant($"AreaPins?latitude={latitude}&longitude={longitude}&radiuskm={radiuskm}"),
                    new ObservableCollection<TrackingResult.MapPin>());
        }

        public async Task<CartResult> GetCartInfoAsync(
            string username,
            ObservableCollection<NewOrderItem> orderItems,
            int shopId,
            int shopGroupId,
            int shopGroupDeliveryId)
        {
            return await _client.PostAsync("CartInfo",
                new
                {
                    username,
                    orderItems,
                    shopId,
                    shopGroupId,
                    shopGroupDeliveryId
                },
                new CartResult());
        }
        public async Task<List<IxriLia.App.ViewModels.OrderNavModelOrderNavButton>> GetCategoriesAsync(
            int shopgroupId)
        {
            return await _client.GetAsync($"Categories?shopgroupId={shopgroupId}", new List<IxriLia.App.ViewModels.OrderNavModelOrderNavButton>());
        }

        public async Task<List<IxriLia.App.Data.Models.ProductCategory>> GetProductsAsync(
            int shopgroupId,
            int? categoryid,
            int? subcategoryid,
            string search,
            int page)
        {
            return await _client.GetAsync($"Products?shopgroupId={shopgroupId}&categoryid={categoryid}&subcategoryid={subcategoryid}&search={HttpUtility.UrlEncode(search)}&page={page}", new List<IxriLia.App.Data.Models.ProductCategory>());
        }

        public async Task<IxriLia.App.Data.Models.OrderDetailsInfo> GetOrderDetailsInfoAsync(
           long orderId, string userToken, string username)
        {
            return await _client.GetAsync($"OrderDetailsInfo?orderid={orderId}&userToken={HttpUtility.UrlEncode(userToken)}&username={HttpUtility.UrlEncode(username)}",
                new IxriLia.App.Data.Models.OrderDetailsInfo());
        }

        public async Task<UserProfile> GetProfileAsync(string userToken, string username)
        {
            return
                await _client.GetAsync("Profile?userToken=" + HttpUtility.UrlEncode(userToken) + "&username=" + HttpUtility.UrlEncode(username),
                    new UserProfile());
        }

        public async Task<ObservableCollection<string>> LookupPostcodeAsync(string postcode)
        {
            return await _client.GetAsync("LookupPostcode?postcode=" + HttpUtility.UrlEncode(postcode), new ObservableCollection<string>());
        }

        public async Task<TrackingResult> OrderTrackingAsync(
            string userToken,
            string username,
            long orderId,
            string ordertoken)
        {
            return await _client.GetAsync($"OrderTracking?userToken={HttpUtility.UrlEncode(userToken)}&username={HttpUtility.UrlEncode(username)}&orderId={orderId}&ordertoken={HttpUtility.UrlEncode(ordertoken)}",
                new TrackingResult() );
        }

        public async Task<OrderResult> PlaceOrderAsync(
            string username,
             ObservableCollection<NewOrderItem> orderItems,
            int shopId,
            int shopGroupId,
            int shopGroupDeliveryId,
            string customerAppInfo)
        {
            return
                await _client.PostAsync("PlaceOrder",
                    new
                    {
                        username,
                        orderItems,
                        shopId,
                        shopGroupId,
                        shopGroupDeliveryId,
                        customerAppInfo
                    }, new OrderResult());
        }

        public async Task<IxriLia.App.Model.Orders.ShopSearchResults> ShopByNameAsync(string name)
        {
            return
                await _client.GetAsync("ShopByName?name=" + HttpUtility.UrlEncode(name),
                    new IxriLia.App.Model.Orders.ShopSearchResults());
        }

        public async Task<List<IxriLia.App.Model.Orders.ShopSearchResults>> ShopSearchAsync(string postcode)
        {
            return
                await _client.GetAsync<List<IxriLia.App.Model.Orders.ShopSearchResults>>("ShopSearch?postcode=" + HttpUtility.UrlEncode(postcode),
                    null);
        }

        public async Task<List<IxriLia.App.Model.Orders.ShopSearchResults>> ShopSearchPositionAsync(double latitude, double longitude)
        {
            return
                await _client.GetAsync<List<IxriLia.App.Model.Orders.ShopSearchResults>>(FormattableString.Invariant($"ShopSearchPosition?latitude={latitude}&longitude={longitude}"),
                    default(List<IxriLia.App.Model.Orders.ShopSearchResults>));
        }
    }

    
    public class MapPin
    {
    }

    
    public class CartResult
    {
        
        private string CurrencySymbolField;
        
        private decimal DeliveryCostField;
        
        private decimal DiscountField;
        
        private string MessageField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrencySymbol
        {
            get
            {
                return this.CurrencySymbolField;
            }
            set
            {
                this.CurrencySymbolField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DeliveryCost
        {
            get
            {
                return this.DeliveryCostField;
            }
            set
            {
                this.DeliveryCostField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount
        {
            get
            {
                return this.DiscountField;
            }
            set
            {
                this.DiscountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }

    }

    
    public class NewOrderItem
    {
        
        private short AllowsubstitutionField;
        
        private decimal NewcostField;
        
        private long ProductIdField;
        
        private int QuantityField;
        
        private decimal UnitPriceField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public short Allowsubstitution
        {
            get
            {
                return this.AllowsubstitutionField;
            }
            set
            {
                this.AllowsubstitutionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Newcost
        {
            get
            {
                return this.NewcostField;
            }
            set
            {
                this.NewcostField = value;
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
        public int Quantity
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
        public decimal UnitPrice
        {
            get
            {
                return this.UnitPriceField;
            }
            set
            {
                this.UnitPriceField = value;
            }
        }

    }

    
    public class OrderResult
    {
        
        private string MessageField;
        
        private string OrderMessageField;
        
        private long OrderIdField;
        
        private string OrderTokenField;
        
        private bool ValidField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OrderMessage
        {
            get
            {
                return this.OrderMessageField;
            }
            set
            {
                this.OrderMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long OrderId
        {
            get
            {
                return this.OrderIdField;
            }
            set
            {
                this.OrderIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OrderToken
        {
            get
            {
                return this.OrderTokenField;
            }
            set
            {
                this.OrderTokenField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Valid
        {
            get
            {
                return this.ValidField;
            }
            set
            {
                this.ValidField = value;
            }
        }

    }

    
    public class UserProfile
    {
        
        private decimal CreditField;
        
        private string CreditDisplayField;
        
        private decimal RatingField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Credit
        {
            get
            {
                return this.CreditField;
            }
            set
            {
                this.CreditField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CreditDisplay
        {
            get
            {
                return this.CreditDisplayField;
            }
            set
            {
                this.CreditDisplayField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Rating
        {
            get
            {
                return this.RatingField;
            }
            set
            {
                this.RatingField = value;
            }
        }

    }

 
    public class TrackingResult
    {
        private string AppSubTitleField;
        private string MainTitleField;
        private ObservableCollection<MapPin> MapPinsField;
        private string OrderStatusField;
        private ObservableCollection<OrderSummary> RecentOrdersField;
        private string SubTitleField;
        private string TrackingUrlField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AppSubTitle
        {
            get
            {
                return this.AppSubTitleField;
            }
            set
            {
                this.AppSubTitleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MainTitle
        {
            get
            {
                return this.MainTitleField;
            }
            set
            {
                this.MainTitleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ObservableCollection<MapPin> MapPins
        {
            get
            {
                return this.MapPinsField;
            }
            set
            {
                this.MapPinsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OrderStatus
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
        public ObservableCollection<OrderSummary> RecentOrders
        {
            get
            {
                return this.RecentOrdersField;
            }
            set
            {
                this.RecentOrdersField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubTitle
        {
            get
            {
                return this.SubTitleField;
            }
            set
            {
                this.SubTitleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TrackingUrl
        {
            get
            {
                return this.TrackingUrlField;
            }
            set
            {
                this.TrackingUrlField = value;
            }
        }



        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name = "TrackingResult.MapPin", Namespace = "http://schemas.datacontract.org/2004/07/IxriLia.Models")]
        public class MapPin
        {

            private string IconField;

            private double LatField;

            private double LngField;

            private int SizeField;

            private string TitleField;

            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Icon
            {
                get
                {
                    return this.IconField;
                }
                set
                {
                    this.IconField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            public double Lat
            {
                get
                {
                    return this.LatField;
                }
                set
                {
                    this.LatField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            public double Lng
            {
                get
                {
                    return this.LngField;
                }
                set
                {
                    this.LngField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            public int Size
            {
                get
                {
                    return this.SizeField;
                }
                set
                {
                    this.SizeField = value;
                }
            }

            [System.Runtime.Serialization.DataMemberAttribute()]
            public string Title
            {
                get
                {
                    return this.TitleField;
                }
                set
                {
                    this.TitleField = value;
                }
            }
        }
    }

    
    public class OrderSummary
    {
        
        private string IconField;
        
        private long OrderidField;
        
        private System.DateTime OrdertimestampUtcField;
        
        private string Summary1Field;
        
        private string Summary2Field;
        
        private string Summary3Field;
        
        private string Summary4Field;
        
        private string TitleField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Icon
        {
            get
            {
                return this.IconField;
            }
            set
            {
                this.IconField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Orderid
        {
            get
            {
                return this.OrderidField;
            }
            set
            {
                this.OrderidField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime OrdertimestampUtc
        {
            get
            {
                return this.OrdertimestampUtcField;
            }
            set
            {
                this.OrdertimestampUtcField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Summary1
        {
            get
            {
                return this.Summary1Field;
            }
            set
            {
                this.Summary1Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Summary2
        {
            get
            {
                return this.Summary2Field;
            }
            set
            {
                this.Summary2Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Summary3
        {
            get
            {
                return this.Summary3Field;
            }
            set
            {
                this.Summary3Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Summary4
        {
            get
            {
                return this.Summary4Field;
            }
            set
            {
                this.Summary4Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title
        {
            get
            {
                return this.TitleField;
            }
            set
            {
                this.TitleField = value;
            }
        }

    }
}

/*
 * Async calls for the customer side of ordering: finding shops, browsing categories and products,
 * pricing and placing an order, confirming it with address and contact details, and tracking
 * orders and nearby pins. Results come back either as OrderService types or as app models, several
 * of them wrapped in ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using IxriLia.App.Data.Models;
using IxriLia.App.ViewModels;

namespace IxriLia.App.Model.Orders
{
    public interface IOrderProvider
    {
        /// <summary>
        /// Confirmation sends the delivery address, contact details, a voucher code and a numeric
        /// substitution option, and returns a string.
        /// </summary>
        Task<string> ConfirmOrderWithMessage(long orderId,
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
                                             int substitutionOption
                                             );

       
        /// <summary>
        /// Shops can be searched by coordinates or by postcode through the two overloads.
        /// </summary>
        Task<ObservableCollection<ShopSearchResults>> ShopSearch(double latitude, double longitude);
        Task<ObservableCollection<ShopSearchResults>> ShopSearch(string postcode);

        Task<OrderService.TrackingResult> OrderTracking(string userToken, 
                                                        string username, long orderId,
                                                        string ordertoken);

        Task<ObservableCollection<string>> LookupPostcode(string postcode);

        Task<ObservableCollection<CategoryNavButton>> GetCategories(int shopgroupId);

        /// <summary>
        /// Category and subcategory are nullable and page defaults to 1, so a first-page call may
        /// pass only the shop group and a search query.
        /// </summary>
        Task<ObservableCollection<ProductCategory>> GetProducts(
            int shopgroupId, 
            int? categoryid, 
            int? subcategoryid, 
            string searchQuery, 
            int page = 1);


        Task<OrderService.OrderResult> PlaceOrder(string username, IEnumerable<OrderService.NewOrderItem> orderitems, int shopId, int shopGroupId, int shopGroupDeliveryId, string customerAppInfo);

        /// <summary>
        /// Takes the same items and the same shop, group and delivery ids as PlaceOrder, minus the
        /// app info string.
        /// </summary>
        Task<OrderService.CartResult> GetCartInfo(string username, IEnumerable<OrderService.NewOrderItem> orderitems, int shopId, int shopGroupId, int shopGroupDeliveryId);
            
        Task<ObservableCollection<OrderService.TrackingResult.MapPin>> GetAreaPins(double latitude, double longitude, double radiuskm);
        Task<OrderService.UserProfile> GetProfile(string userToken, string username);
        Task<ShopSearchResults> GetShopByName(string name);
        Task<OrderDetailsInfo> GetOrderDetailsInfoAsync(long orderId, string userToken, string username);
    }
}

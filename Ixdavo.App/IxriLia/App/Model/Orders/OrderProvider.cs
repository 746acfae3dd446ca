/*
 * Wraps an order service client in async methods that pass arguments straight through and return
 * its results. Most methods turn a thrown exception into an empty or default object, or a fixed
 * apology message, so callers receive a value instead of an exception. GetOrderDetailsInfoAsync
 * and both ShopSearch overloads let failures reach the caller. Product and shop results are copied
 * from service types into app-side models. Each ShopSearchResults item carries a command that
 * sends a GoToShop message with itself as the sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using IxriLia.App.Base;
using static IxriLia.App.Helpers.MessagingHelper;
using static OrderService.TrackingResult;

namespace IxriLia.App.Model.Orders
{
    public class OrderProvider : IOrderProvider
    {
        /// <summary>
        /// One client instance, created in the constructor, serves every call this provider makes.
        /// </summary>
        readonly OrderService.OrderServiceClient _orderServiceClient;
        public OrderProvider()
        {
            _orderServiceClient = new OrderService.OrderServiceClient();
        }

        public async System.Threading.Tasks.Task<OrderService.CartResult> GetCartInfo(string username, IEnumerable<OrderService.NewOrderItem> orderitems, int shopId, int shopGroupId, int shopGroupDeliveryId)
        {
            try
            {
                // The items are copied into a new ObservableCollection, the collection type the
                // client call is given. Deferred enumeration of the caller's sequence therefore
                // happens here, inside the try.
                return await _orderServiceClient.GetCartInfoAsync(username, new System.Collections.ObjectModel.ObservableCollection<OrderService.NewOrderItem>(orderitems), shopId, shopGroupId, shopGroupDeliveryId);
            }
            catch (Exception ex)
            {
                // Any exception yields a CartResult with all default values, so a failure looks
                // like an empty result rather than an error.
                return new OrderService.CartResult();
            }
        }

        public async System.Threading.Tasks.Task<OrderService.OrderResult> PlaceOrder(string username, IEnumerable<OrderService.NewOrderItem> orderitems, int shopId, int shopGroupId, int shopGroupDeliveryId, string customerAppInfo)
        {
            try
            {
                return await _orderServiceClient.PlaceOrderAsync(username, new System.Collections.ObjectModel.ObservableCollection<OrderService.NewOrderItem>(orderitems), shopId, shopGroupId, shopGroupDeliveryId, customerAppInfo);
            }
            catch (Exception ex)
            {
                // Whatever the actual exception was, the caller gets an invalid result whose
                // Message points to the data connection.
                return new OrderService.OrderResult() { Valid = false, Message = "Sorry, there was a problem.  Do you have a data connection?" };
            }
        }

        public async System.Threading.Tasks.Task<OrderDetailsInfo> GetOrderDetailsInfoAsync(long orderId, string userToken, string username)
        {
            // There is no try/catch here, so service or connection errors propagate to the
            // awaiting caller.
            return await _orderServiceClient.GetOrderDetailsInfoAsync(orderId, userToken, username);
        }

        public async System.Threading.Tasks.Task<string> ConfirmOrderWithMessage(long orderId, string orderToken, string userToken, string address1, string address2, string address3, string address4, string postcode, string deliveryInfo, string contactName, string mobilePhone, string homePhone, string voucherCode, int substitutionOption)
        {
            try
            {
                // Returns the service's string reply. On any exception the same apology text used
                // by PlaceOrder comes back instead, so callers can detect failure only from the
                // string's content.
                return await _orderServiceClient.ConfirmOrderAsync(orderId, orderToken, userToken, address1, address2, address3, address4, postcode, deliveryInfo, contactName, mobilePhone, homePhone, voucherCode, substitutionOption);
            }
            catch (Exception ex)
            {
                return "Sorry, there was a problem.  Do you have a data connection?";
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<MapPin>> GetAreaPins(double latitude, double longitude, double radiuskm)
        {
            try
            {
                return await _orderServiceClient.GetAreaPinsAsync(latitude, longitude, radiuskm);
            }
            catch
            {
                // An empty pin collection on failure cannot be told apart from an area with no
                // pins.
                return new System.Collections.ObjectModel.ObservableCollection<MapPin>();
            }
        }

        public async System.Threading.Tasks.Task<OrderService.TrackingResult> OrderTracking(string userToken, string username, long orderId, string ordertoken)
        {
            try
            {
                return await _orderServiceClient.OrderTrackingAsync(userToken, username, orderId, ordertoken);
            }
            catch
            {
                // Like GetProfile below, this falls back to a freshly constructed default object
                // when the call throws.
                return new OrderService.TrackingResult();
            }
        }

        public async System.Threading.Tasks.Task<OrderService.UserProfile> GetProfile(string userToken, string username)
        {
            try
            {
                return await _orderServiceClient.GetProfileAsync(userToken, username);
            }
            catch
            {
                return new OrderService.UserProfile();
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<CategoryNavButton>> GetCategories(int shopgroupId)
        {
            try
            {
                // Each service category is wrapped in a CategoryNavButton. A failure in the call
                // or in any wrapper constructor gives an empty list for the whole call.
                return new System.Collections.ObjectModel.ObservableCollection<CategoryNavButton>((await _orderServiceClient.GetCategoriesAsync(shopgroupId)).Select(c => new CategoryNavButton(c)));
            }
            catch
            {
                return new System.Collections.ObjectModel.ObservableCollection<CategoryNavButton>();
            }
        }
        /// <summary>
        /// page defaults to 1. The nullable category and subcategory ids and the search query go to
        /// the service unchanged, so any filtering happens there.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ProductCategory>> GetProducts(int shopgroupId, int? categoryid, int? subcategoryid, string searchQuery, int page = 1)
        {
            try
            {
                var prods = await _orderServiceClient.GetProductsAsync(shopgroupId, categoryid, subcategoryid, searchQuery, page);
                if (prods != null)
                {
                    // Each service category and each of its products is copied field by field into
                    // ProductCategory and Product objects. A category whose Products is null makes
                    // Select throw, and the catch then returns an empty result for the whole call.
                    return new System.Collections.ObjectModel.ObservableCollection<ProductCategory>(
 prods.Select(c => new ProductCategory
 {
     CategoryTitle = c.CategoryTitle,
     ShopId = c.ShopId,
     ShopName = c.ShopName,
     CategoryId = c.CategoryId,
     CategoryName = c.CategoryName,
     SubCategoryId = c.SubCategoryId,
     SubCategoryName = c.SubCategoryName,

     Products = c.Products.Select(p =>
       new Product()
       {
           ProductId = p.ProductId,
           ProductName = p.ProductName,
           Description = p.Description,
           Price = p.Price,
           PriceFormat = p.PriceFormat,
           Image = p.Image
       }
           ).ToList()
 }).ToList()
 );
                }
                else
                    return new System.Collections.ObjectModel.ObservableCollection<ProductCategory>();

            }
            catch
            {
                return new System.Collections.ObjectModel.ObservableCollection<ProductCategory>();
            }
        }

        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<string>> LookupPostcode(string postcode)
        {
            try
            {
                return await _orderServiceClient.LookupPostcodeAsync(postcode);
            }
            catch (Exception ex)
            {
                return new System.Collections.ObjectModel.ObservableCollection<string>();
            }
        }

        public async System.Threading.Tasks.Task<ShopSearchResults> GetShopByName(string name)
        {
            try
            {
                return await _orderServiceClient.ShopByNameAsync(name);
            }
            catch
            {
                // Unlike the other lookups, failure here gives null, so callers must check for it.
                return null;
            }
        }
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ShopSearchResults>> ShopSearch(string postcode)
        {
            try
            {
                var res = await _orderServiceClient.ShopSearchAsync(postcode);
                if (res == null)
                {
                    // A null response is turned into an exception and the catch rethrows it
                    // unchanged. Both a failed call and a null reply therefore reach the caller as
                    // exceptions rather than as an empty list.
                    throw (new Exception());
                }
                // Each result is copied into a new ShopSearchResults, whose display setters go
                // through SetProperty and which exposes SelectShopCommand.
                return new System.Collections.ObjectModel.ObservableCollection<ShopSearchResults>(res.Select(s => new ShopSearchResults() { ShopId = s.ShopId, ShopGroupId = s.ShopGroupId, ShopGroupDeliveryId = s.ShopGroupDeliveryId, Text = s.Text, Detail = s.Detail, Image = s.Image, Text2 = s.Text2, DetailLong = s.DetailLong, CoverImage = s.CoverImage, CoverImage2 = s.CoverImage2 }));
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Same as the postcode overload, with the same mapping and null-to-exception handling, but
        /// searched by position.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.ObjectModel.ObservableCollection<ShopSearchResults>> ShopSearch(double latitude, double longitude)
        {
            try
            {
                var res = await _orderServiceClient.ShopSearchPositionAsync(latitude, longitude);
                if (res == null)
                {
                    throw (new Exception());
                }
                return new System.Collections.ObjectModel.ObservableCollection<ShopSearchResults>(res.Select(s => new ShopSearchResults() { ShopId = s.ShopId, ShopGroupId = s.ShopGroupId, ShopGroupDeliveryId = s.ShopGroupDeliveryId, Text = s.Text, Detail = s.Detail, Image = s.Image, Text2 = s.Text2, DetailLong = s.DetailLong, CoverImage = s.CoverImage, CoverImage2 = s.CoverImage2 }));
            }
            catch (Exception ex)
            {
                throw;
            }
        }


    }

    /// <summary>
    /// A shop search entry. The string display properties go through SetProperty, while the three
    /// id properties are plain auto-properties that raise no change notice.
    /// </summary>
    public class ShopSearchResults : BaseViewModel
    {
        #region properties
        string _text;
        string _detail;
        string _image;
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }
        public string Detail
        {
            get { return _detail; }
            set { SetProperty(ref _detail, value); }
        }
        public string Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }
        public ICommand SelectShopCommand
        {
            get
            {
                // A new Command is built on every get. Running it passes this entry to Send with
                // Message.GoToShop and an empty string, so the whole selected entry, ids included,
                // travels with the message.
                return new Xamarin.Forms.Command(() =>
                {
                    Send(this, Message.GoToShop, "");
                });
            }
        }
        public int ShopId { get; set; }
        /// <summary>
        /// ShopGroupId and ShopGroupDeliveryId are nullable, unlike ShopId, and are copied as they
        /// are from the service result.
        /// </summary>
        public int? ShopGroupId { get; set; }
        public int? ShopGroupDeliveryId { get; set; }

        string _text2;
        string _detailLong;
        string _coverImage;
        string _coverImage2;
        public string Text2
        {
            get { return _text2; }
            set { SetProperty(ref _text2, value); }
        }
        public string DetailLong
        {
            get { return _detailLong; }
            set { SetProperty(ref _detailLong, value); }
        }
        public string CoverImage
        {
            get { return _coverImage; }
            set { SetProperty(ref _coverImage, value); }
        }
        public string CoverImage2
        {
            get { return _coverImage2; }
            set { SetProperty(ref _coverImage2, value); }
        }

        #endregion
    }
}

// Replacement of the Ixdavo back end (a stand-in for the real server).
// The in-memory state: the seed file (seed.json) is read straight into these classes, and the
// routes change them. Names of answer properties are written where the answers are built.
using System.Text.Json;

namespace Ixdavo.Server;

/// <summary>Numbers as in the client's DriverService.OrderStatus.</summary>
public enum OrderStatus : short
{
    Cart = 0, Ordered = 1, Cancelled = 2, Paused = 3, Confirmed = 4, Shipped = 5, Pending = 6, Lead = 7,
    Code10 = 8, CancelledCode10 = 9, WaitingForCustomerReply = 10, WaitingForDriverReply = 11,
    WaitingForShopReply = 12, WaitingForShopPickup = 13,
}

public class Seed
{
    public string DriversChannel { get; set; } = "drivers";
    public string OurPhone { get; set; } = "";
    public int PageSize { get; set; } = 20;
    public DriverAccuracy DriverAccuracy { get; set; } = new();
    public List<ShopGroup> ShopGroups { get; set; } = new();
    public List<Shop> Shops { get; set; } = new();
    public List<Product> Products { get; set; } = new();
    public List<Address> Addresses { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public List<Voucher> Vouchers { get; set; } = new();
    public List<Message> Messages { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
}

public class DriverAccuracy
{
    public decimal AndroidAccuracy { get; set; }
    public decimal IosAccuracy { get; set; }
    public decimal WindowsPhoneAccuracy { get; set; }
    public int MinimumBatteryLevelForThisAccuracy { get; set; }
    public decimal AccuracyOnCharge { get; set; }
}

public class ShopGroup
{
    public int ShopGroupId { get; set; }
    public string Name { get; set; }
    public string CurrencySymbol { get; set; } = "£";
    public decimal DeliveryFee { get; set; }
    public decimal FreeDeliveryFrom { get; set; }
    public decimal MinimumOrder { get; set; }
    public decimal DriverPay { get; set; }
    public decimal DriverPayPerItem { get; set; }
    public List<Category> Categories { get; set; } = new();
}

public class Category
{
    public int CategoryId { get; set; }
    public string Name { get; set; }
    public int Sort { get; set; }
    public List<Subcategory> Subcategories { get; set; } = new();
}

public class Subcategory
{
    public int SubcategoryId { get; set; }
    public string Name { get; set; }
    public int Sort { get; set; }
}

public class Product
{
    public long ProductId { get; set; }
    public int ShopGroupId { get; set; }
    public int CategoryId { get; set; }
    public int? SubcategoryId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; } = "";
    public decimal Price { get; set; }
    public string Unit { get; set; } = "each";
    public string Image { get; set; } = "";
    /// <summary>Sold loose: the driver enters the price actually paid.</summary>
    public bool PriceByWeight { get; set; }
}

public class Shop
{
    public int ShopId { get; set; }
    public int ShopGroupId { get; set; }
    public int ShopGroupDeliveryId { get; set; }
    public string Name { get; set; }
    public string Detail { get; set; } = "";
    public string DetailLong { get; set; } = "";
    public string Address { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double RadiusKm { get; set; }
    public List<string> Districts { get; set; } = new();
    /// <summary>Products of the group that this shop does not sell.</summary>
    public List<long> NotSold { get; set; } = new();
    public string Image { get; set; } = "";
    public string CoverImage { get; set; } = "";
    public string CoverImage2 { get; set; } = "";
}

public class Address
{
    public string Postcode { get; set; }
    public string Line { get; set; }
    public string Town { get; set; }
    public string County { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string OneLine => $"{Line}, {Town}, {County}";
}

public class User
{
    public long UserId { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; } = "";
    public string Surname { get; set; } = "";
    public string Postcode { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Token { get; set; }
    public bool IsDriver { get; set; }
    public decimal Credit { get; set; }
    public decimal Rating { get; set; }
    /// <summary>DriverService.AppSettings flags (EnterPricePage = 1).</summary>
    public int Flags { get; set; }
    // Kept from the app's calls.
    public string DeviceId { get; set; }
    public string DeviceInfo { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double? Accuracy { get; set; }
    public double? Heading { get; set; }
    public int? BatteryPercent { get; set; }
    public int? SecondsLeft { get; set; }
    public DateTime? LocationUtc { get; set; }
    public DateTime? RejectAllDate { get; set; }
    public HashSet<long> RejectedOrders { get; set; } = new();
    public HashSet<long> ReceivedInvites { get; set; } = new();
    public string Name => $"{FirstName} {Surname}".Trim();
}

public class Voucher
{
    public string Code { get; set; }
    public decimal Amount { get; set; }
}

public class Message
{
    public long MessageId { get; set; }
    public long UserId { get; set; }
    public string Title { get; set; }
    public string Summary { get; set; }
    public string Url { get; set; }
    /// <summary>OrderService.MessageStatus: Sent 0, Received 1, Read 2, Hidden 3.</summary>
    public short Status { get; set; }
}

public class Order
{
    public long OrderId { get; set; }
    public string OrderToken { get; set; }
    public long? UserId { get; set; }
    public int ShopId { get; set; }
    public OrderStatus Status { get; set; } = OrderStatus.Cart;
    public bool Paid { get; set; }
    public string Pin { get; set; } = "";
    public List<OrderItem> Items { get; set; } = new();
    public string Address1 { get; set; } = "";
    public string Address2 { get; set; } = "";
    public string Address3 { get; set; } = "";
    public string Address4 { get; set; } = "";
    public string Postcode { get; set; } = "";
    public string DeliveryInfo { get; set; } = "";
    public string ContactName { get; set; } = "";
    public string MobilePhone { get; set; } = "";
    public string HomePhone { get; set; } = "";
    public string VoucherCode { get; set; } = "";
    public int SubstitutionOption { get; set; }
    public decimal DeliveryCost { get; set; }
    public decimal Discount { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    /// <summary>In the seed: how long before the server's start the order was placed.</summary>
    public int MinutesAgo { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? DeliveredUtc { get; set; }
    public long? DriverId { get; set; }
    public string CustomerAppInfo { get; set; } = "";
    public string DriverAppInfo { get; set; } = "";
    public List<string> Receipts { get; set; } = new();

    public decimal SubTotal => Items.Sum(i => i.Total);
    public decimal Total => Math.Max(0, SubTotal + DeliveryCost - Discount);
    public DateTime DeliverByUtc => CreatedUtc.AddHours(2);
}

public class OrderItem
{
    public long ItemId { get; set; }
    public long ProductId { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public bool RequireNewPrice { get; set; }
    // Set by the driver's changes at completion.
    public decimal? NewTotal { get; set; }
    public bool InStock { get; set; } = true;
    public string SubstitutionName { get; set; }
    public decimal? PurchasedQuantity { get; set; }
    public decimal Total => !InStock ? 0 : NewTotal ?? Math.Round(Quantity * UnitPrice, 2);
}

/// <summary>One message of the PubNub replacement.</summary>
public record PubMessage(string Channel, JsonElement Message, long Timetoken);

/// <summary>An answer other than 200 (401 for an unknown token, 404, 400).</summary>
public class ApiError : Exception
{
    public int Status { get; }
    public ApiError(int status, string message = null) : base(message ?? status.ToString()) { Status = status; }
}

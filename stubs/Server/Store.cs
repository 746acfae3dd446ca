// Replacement of the Ixdavo back end (a stand-in for the real server).
// The state loaded from the seed file and what the customer, account and message routes compute
// from it. Callers hold Gate while they call in; the driver routes are in Store.Drivers.cs.
using System.Globalization;
using System.Text.Json;

namespace Ixdavo.Server;

public partial class Store
{
    public readonly object Gate = new();
    public readonly Seed Data;
    public readonly PubSub Hub;
    public readonly string DataDir;
    readonly Random _random = new();
    long _nextOrderId, _nextItemId, _nextMessageId, _nextUserId;

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public Store(Seed seed, PubSub hub, string dataDir)
    {
        Data = seed;
        Hub = hub;
        DataDir = dataDir;
        var now = DateTime.UtcNow;
        foreach (var o in Data.Orders)
        {
            if (o.CreatedUtc == default) o.CreatedUtc = now.AddMinutes(-o.MinutesAgo);
            if (string.IsNullOrEmpty(o.OrderToken)) o.OrderToken = NewToken();
            if (o.Latitude == 0 && o.Longitude == 0) (o.Latitude, o.Longitude) = Locate(o.Postcode, o.Address1, ShopOf(o));
        }
        foreach (var m in Data.Messages)
            if (string.IsNullOrEmpty(m.Url)) m.Url = MessageUrl(m.Title, m.Summary);
        foreach (var u in Data.Users)
            if (string.IsNullOrEmpty(u.Token)) u.Token = NewToken();
        _nextOrderId = Data.Orders.Select(o => o.OrderId).DefaultIfEmpty(1000).Max() + 1;
        _nextItemId = Data.Orders.SelectMany(o => o.Items).Select(i => i.ItemId).DefaultIfEmpty(0).Max() + 1;
        _nextMessageId = Data.Messages.Select(m => m.MessageId).DefaultIfEmpty(0).Max() + 1;
        _nextUserId = Data.Users.Select(u => u.UserId).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>Tells the drivers about the paid orders of the seed that wait for a driver.</summary>
    public void AnnounceWaitingOrders()
    {
        foreach (var o in Data.Orders.Where(WaitsForDriver))
            AnnounceToDrivers(o);
    }

    // ---------------------------------------------------------------- helpers

    string NewToken() => Guid.NewGuid().ToString("N");

    string NewPin() => _random.Next(1000, 10000).ToString(Inv);

    public static string Outward(string postcode)
    {
        var s = (postcode ?? "").Replace(" ", "").ToUpperInvariant();
        if (s.Length >= 5 && char.IsDigit(s[^3]) && char.IsLetter(s[^2]) && char.IsLetter(s[^1]))
            return s[..^3];
        return s;
    }

    static string NormPostcode(string postcode) => (postcode ?? "").Replace(" ", "").ToUpperInvariant();

    public static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        const double r = 6371.0;
        double rad(double d) => d * Math.PI / 180;
        var dLat = rad(lat2 - lat1);
        var dLng = rad(lng2 - lng1);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        return 2 * r * Math.Asin(Math.Sqrt(a));
    }

    static string Compass(double lat1, double lng1, double lat2, double lng2)
    {
        var y = (lng2 - lng1) * Math.Cos((lat1 + lat2) / 2 * Math.PI / 180);
        var x = lat2 - lat1;
        if (x == 0 && y == 0) return "";
        var degrees = (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        return new[] { "N", "NE", "E", "SE", "S", "SW", "W", "NW" }[(int)Math.Round(degrees / 45) % 8];
    }

    public static string Money(string symbol, decimal amount) => symbol + amount.ToString("0.00", Inv);

    string Money(decimal amount) => Money(Data.ShopGroups.FirstOrDefault()?.CurrencySymbol ?? "£", amount);

    /// <summary>A page the app's web view can show without another host: the text itself.</summary>
    static string MessageUrl(string title, string text) =>
        "data:text/plain;charset=utf-8," + $"{title}\n\n{text}".Replace("%", "%25").Replace("#", "%23").Replace("\n", "%0A");

    Shop ShopOf(Order o) => Data.Shops.FirstOrDefault(s => s.ShopId == o.ShopId);
    ShopGroup GroupOf(Shop s) => s == null ? null : Data.ShopGroups.FirstOrDefault(g => g.ShopGroupId == s.ShopGroupId);
    Product ProductOf(long id) => Data.Products.FirstOrDefault(p => p.ProductId == id);
    Order OrderOf(long id) => Data.Orders.FirstOrDefault(o => o.OrderId == id);

    /// <summary>Where a delivery goes: the held address, else the district's addresses, else the shop.</summary>
    (double, double) Locate(string postcode, string address1, Shop shop)
    {
        var pc = NormPostcode(postcode);
        var exact = Data.Addresses.FirstOrDefault(a => NormPostcode(a.Postcode) == pc &&
            string.Equals(a.Line, (address1 ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        if (exact != null) return (exact.Latitude, exact.Longitude);
        var near = Data.Addresses.Where(a => NormPostcode(a.Postcode) == pc).ToList();
        if (near.Count == 0) near = Data.Addresses.Where(a => Outward(a.Postcode) == Outward(postcode)).ToList();
        if (near.Count > 0) return (near.Average(a => a.Latitude), near.Average(a => a.Longitude));
        return shop == null ? (0, 0) : (shop.Latitude, shop.Longitude);
    }

    /// <summary>The user of the first token given; 401 when none is given or it is unknown.</summary>
    public User Need(params string[] tokens) => Maybe(tokens) ?? throw new ApiError(401);

    /// <summary>Null when no token is given; 401 when the token is unknown.</summary>
    public User Maybe(params string[] tokens)
    {
        var token = tokens.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t))?.Trim();
        if (token == null) return null;
        return Data.Users.FirstOrDefault(u => u.Token == token) ?? throw new ApiError(401);
    }

    /// <summary>Adds a message to the user's box and pushes it to the user's own channel.</summary>
    public Message AddMessage(User user, string title, string summary)
    {
        var m = new Message
        {
            MessageId = _nextMessageId++, UserId = user.UserId, Title = title, Summary = summary,
            Url = MessageUrl(title, summary), Status = 0,
        };
        Data.Messages.Add(m);
        Hub.Publish(user.Token, Push(title, summary, "messages-" + m.MessageId));
        return m;
    }

    /// <summary>A PubNubMessage: pn_gcm.data holds the NotificationData fields.</summary>
    static object Push(string title, string msg, string page, string inviteid = "") => new
    {
        pn_gcm = new
        {
            data = new { title, msg, phonehome = "", trackseconds = "", accuracy = "", page, inviteid },
        },
        pn_apns = new { aps = new { alert = title + ": " + msg } },
        pn_debug = false,
    };

    // ---------------------------------------------------------------- api/AuthService

    public class AuthRequest
    {
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public string Postcode { get; set; }
        public string Phone { get; set; }
        public string Deviceid { get; set; }
        public bool RegisterToDrive { get; set; }
    }

    static object AuthAnswer(bool valid, string token, string message) =>
        new { Valid = valid, Error = valid ? null : message, Token = token, Message = message };

    public object Authenticate(AuthRequest r)
    {
        var email = (r.Email ?? r.Username ?? "").Trim();
        var user = Data.Users.FirstOrDefault(u =>
            string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == r.Password);
        if (user == null || string.IsNullOrEmpty(r.Password))
            return AuthAnswer(false, null, "Incorrect email or password.");
        if (!string.IsNullOrEmpty(r.Deviceid)) user.DeviceId = r.Deviceid;
        return AuthAnswer(true, user.Token, "");
    }

    public object Register(AuthRequest r)
    {
        var email = (r.Username ?? r.Email ?? "").Trim();
        if (email.Length == 0 || !email.Contains('@'))
            return AuthAnswer(false, null, "Please enter a valid email address.");
        if (string.IsNullOrEmpty(r.Password))
            return AuthAnswer(false, null, "Please enter a password.");
        if (Data.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
            return AuthAnswer(false, null, $"The email {email} is already registered. Please sign in instead.");
        var user = new User
        {
            UserId = _nextUserId++, Email = email, Password = r.Password, FirstName = r.Firstname ?? "",
            Surname = r.Surname ?? "", Postcode = r.Postcode ?? "", Phone = r.Phone ?? "",
            Token = NewToken(), IsDriver = r.RegisterToDrive, DeviceId = r.Deviceid, Rating = 5,
        };
        Data.Users.Add(user);
        var hello = string.IsNullOrWhiteSpace(user.FirstName) ? "Hello" : "Hello " + user.FirstName.Trim();
        AddMessage(user, "Welcome to Ixdavo", user.IsDriver
            ? $"{hello}, your driver account is ready. Delivery invites will appear in the driver area."
            : $"{hello}, your account is ready. Find a shop that delivers to you and fill your basket.");
        return AuthAnswer(true, user.Token, "");
    }

    public object ForgottenPassword(AuthRequest r)
    {
        var email = (r.Email ?? r.Username ?? "").Trim();
        var known = email.Length > 0 && Data.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        return known
            ? new { Message = $"A link to reset your password has been sent to {email}.", Valid = true }
            : new { Message = $"Sorry, the email address {email} is not known.", Valid = false };
    }

    // ---------------------------------------------------------------- api/OrderService: shops

    object ShopAnswer(Shop s)
    {
        var g = GroupOf(s);
        var sym = g?.CurrencySymbol ?? "£";
        return new
        {
            Text = s.Name, Detail = s.Detail, Image = s.Image, s.ShopId,
            ShopGroupId = (int?)s.ShopGroupId, ShopGroupDeliveryId = (int?)s.ShopGroupDeliveryId,
            Text2 = g == null ? "" : $"Delivery {Money(sym, g.DeliveryFee)}, free over {Money(sym, g.FreeDeliveryFrom)}",
            DetailLong = s.DetailLong, CoverImage = s.CoverImage, CoverImage2 = s.CoverImage2,
        };
    }

    public object ShopSearch(string postcode)
    {
        var district = Outward(postcode);
        return Data.Shops.Where(s => district.Length > 0 && s.Districts.Any(d => Outward(d) == district))
            .Select(ShopAnswer).ToList();
    }

    public object ShopSearchPosition(double lat, double lng) =>
        Data.Shops.Where(s => Km(lat, lng, s.Latitude, s.Longitude) <= s.RadiusKm)
            .OrderBy(s => Km(lat, lng, s.Latitude, s.Longitude)).Select(ShopAnswer).ToList();

    public object ShopByName(string name)
    {
        static string norm(string v) => new string((v ?? "").Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        var key = norm(name);
        var shop = Data.Shops.FirstOrDefault(s => string.Equals(s.Name, (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                   ?? Data.Shops.FirstOrDefault(s => key.Length > 0 && norm(s.Name) == key);
        return shop == null ? null : ShopAnswer(shop);
    }

    // The app makes each Icon a Uri, so it is an absolute address on this server.
    public object AreaPins(double lat, double lng, double radiusKm, string iconBase) =>
        Data.Shops.Where(s => Km(lat, lng, s.Latitude, s.Longitude) <= radiusKm)
            .Select(s => new { Icon = iconBase + "shop.png", Lat = s.Latitude, Lng = s.Longitude, Size = 40, Title = s.Name })
            .ToList();

    // ---------------------------------------------------------------- api/OrderService: catalogue

    public object Categories(int shopGroupId)
    {
        var g = Data.ShopGroups.FirstOrDefault(x => x.ShopGroupId == shopGroupId);
        if (g == null) return new List<object>();
        return g.Categories.OrderBy(c => c.Sort).Select(c => new
        {
            CategoryID = c.CategoryId, SubcategoryID = (int?)null,
            SubNavButtons = c.Subcategories.OrderBy(s => s.Sort).Select(s => new
            {
                CategoryID = c.CategoryId, SubcategoryID = (int?)s.SubcategoryId,
                SubNavButtons = new List<object>(), Link = $"category/{c.CategoryId}/{s.SubcategoryId}",
                s.Sort, Text = s.Name,
            }).ToList(),
            Link = $"category/{c.CategoryId}", c.Sort, Text = c.Name,
        }).ToList();
    }

    const string ImageHost = "https://www.ixdavo.example/images/";

    object ProductAnswer(Product p, string symbol) => new
    {
        p.ProductId, ProductName = p.Name, p.Description, p.Price,
        PriceFormat = Money(symbol, p.Price) + (p.PriceByWeight ? "/" + p.Unit : ""),
        Image = ImageHost + p.Image, Quantity = 0, // the app binds it to a UriImageSource, which takes absolute addresses only

    };

    public object Products(int shopGroupId, int? categoryId, int? subcategoryId, string search, int page)
    {
        var g = Data.ShopGroups.FirstOrDefault(x => x.ShopGroupId == shopGroupId);
        if (g == null) return new List<object>();
        var shop = Data.Shops.FirstOrDefault(s => s.ShopGroupId == g.ShopGroupId);
        Category cat(Product p) => g.Categories.FirstOrDefault(c => c.CategoryId == p.CategoryId);
        Subcategory sub(Product p) => cat(p)?.Subcategories.FirstOrDefault(s => s.SubcategoryId == p.SubcategoryId);
        var words = (search ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var list = Data.Products.Where(p => p.ShopGroupId == g.ShopGroupId && cat(p) != null)
            .Where(p => categoryId == null || p.CategoryId == categoryId)
            .Where(p => subcategoryId == null || p.SubcategoryId == subcategoryId)
            .Where(p => words.All(w => (p.Name + " " + p.Description).Contains(w, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(p => cat(p).Sort).ThenBy(p => sub(p)?.Sort ?? 0).ThenBy(p => p.ProductId)
            .Skip((Math.Max(page, 1) - 1) * Data.PageSize).Take(Data.PageSize).ToList();
        var answer = new List<object>();
        foreach (var run in list.GroupBy(p => (p.CategoryId, p.SubcategoryId)))
        {
            var first = run.First();
            var c = cat(first);
            var s = sub(first);
            answer.Add(new
            {
                ShopName = g.Name, ShopId = shop?.ShopId ?? 0, CategoryName = c.Name, c.CategoryId,
                SubCategoryName = s?.Name, SubCategoryId = s?.SubcategoryId,
                CategoryTitle = s == null ? c.Name : $"{c.Name} - {s.Name}",
                Products = run.Select(p => ProductAnswer(p, g.CurrencySymbol)).ToList(),
            });
        }
        return answer;
    }

    public object LookupPostcode(string postcode)
    {
        var pc = NormPostcode(postcode);
        var found = Data.Addresses.Where(a => NormPostcode(a.Postcode) == pc).ToList();
        if (found.Count == 0 && pc.Length > 0 && Outward(pc) == pc)
            found = Data.Addresses.Where(a => Outward(a.Postcode) == pc).ToList();
        return found.Select(a => a.OneLine).ToList();
    }

    // ---------------------------------------------------------------- api/OrderService: cart and order

    public class NewOrderItem
    {
        public short Allowsubstitution { get; set; }
        public decimal Newcost { get; set; }
        public long ProductId { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class CartRequest
    {
        public string Username { get; set; }
        public string Token { get; set; }
        public string UserToken { get; set; }
        public List<NewOrderItem> OrderItems { get; set; } = new();
        public int ShopId { get; set; }
        public int ShopGroupId { get; set; }
        public int ShopGroupDeliveryId { get; set; }
        public string CustomerAppInfo { get; set; }
    }

    (Shop, ShopGroup) ShopAndGroup(CartRequest r)
    {
        var shop = Data.Shops.FirstOrDefault(s => s.ShopId == r.ShopId);
        var group = Data.ShopGroups.FirstOrDefault(g => g.ShopGroupId == r.ShopGroupId) ?? GroupOf(shop);
        if (group == null) throw new ApiError(404, "Unknown shop group");
        return (shop, group);
    }

    static decimal Fee(ShopGroup g, decimal subTotal) => subTotal >= g.FreeDeliveryFrom ? 0 : g.DeliveryFee;

    public object CartInfo(CartRequest r)
    {
        var user = Maybe(r.Username, r.Token, r.UserToken);
        var (_, g) = ShopAndGroup(r);
        var subTotal = (r.OrderItems ?? new()).Where(i => i.Quantity > 0)
            .Sum(i => i.Quantity * (ProductOf(i.ProductId)?.Price ?? i.UnitPrice));
        string message = "";
        if (subTotal < g.MinimumOrder)
            message = $"Add {Money(g.CurrencySymbol, g.MinimumOrder - subTotal)} more to reach the minimum order of {Money(g.CurrencySymbol, g.MinimumOrder)}.";
        else if (subTotal < g.FreeDeliveryFrom)
            message = $"Add {Money(g.CurrencySymbol, g.FreeDeliveryFrom - subTotal)} more for free delivery.";
        return new
        {
            CurrencySymbol = g.CurrencySymbol, DeliveryCost = Fee(g, subTotal),
            Discount = Math.Min(user?.Credit ?? 0, subTotal), Message = message,
        };
    }

    static object Refused(string message) =>
        new { Message = message, OrderMessage = "", OrderId = 0L, OrderToken = (string)null, Valid = false };

    public object PlaceOrder(CartRequest r)
    {
        var user = Maybe(r.Username, r.Token, r.UserToken);
        var (shop, g) = ShopAndGroup(r);
        if (shop == null) throw new ApiError(404, "Unknown shop");
        var lines = (r.OrderItems ?? new()).Where(i => i.Quantity > 0).ToList();
        if (lines.Count == 0) return Refused("Your basket is empty.");
        foreach (var line in lines)
        {
            var p = ProductOf(line.ProductId);
            if (p == null || p.ShopGroupId != shop.ShopGroupId || shop.NotSold.Contains(p.ProductId))
                return Refused($"Sorry, {p?.Name ?? "product " + line.ProductId} is not sold by {shop.Name}. Please remove it from your basket.");
        }
        var order = new Order
        {
            OrderId = _nextOrderId++, OrderToken = NewToken(), UserId = user?.UserId, ShopId = shop.ShopId,
            Status = OrderStatus.Cart, Pin = NewPin(), CreatedUtc = DateTime.UtcNow, CustomerAppInfo = r.CustomerAppInfo ?? "",
        };
        foreach (var line in lines)
        {
            var p = ProductOf(line.ProductId);
            order.Items.Add(new OrderItem
            {
                ItemId = _nextItemId++, ProductId = p.ProductId, Quantity = line.Quantity, UnitPrice = p.Price,
                RequireNewPrice = p.PriceByWeight,
            });
        }
        var sub = order.SubTotal;
        if (sub < g.MinimumOrder)
        {
            _nextItemId -= order.Items.Count;
            _nextOrderId--;
            return Refused($"The minimum order is {Money(g.CurrencySymbol, g.MinimumOrder)}. Please add {Money(g.CurrencySymbol, g.MinimumOrder - sub)} more.");
        }
        order.DeliveryCost = Fee(g, sub);
        order.Discount = Math.Min(user?.Credit ?? 0, sub);
        Data.Orders.Add(order);
        return new
        {
            Message = "", OrderId = order.OrderId, OrderToken = order.OrderToken, Valid = true,
            OrderMessage = $"Order {order.OrderId} from {shop.Name}: {order.Items.Count} items, {Money(g.CurrencySymbol, sub)}" +
                           $" plus delivery {Money(g.CurrencySymbol, order.DeliveryCost)}" +
                           (order.Discount > 0 ? $", less credit {Money(g.CurrencySymbol, order.Discount)}" : "") +
                           $". Total {Money(g.CurrencySymbol, order.Total)}.",
        };
    }

    public object OrderDetailsInfo(long orderId, string userToken, string username)
    {
        Maybe(userToken, username);
        var order = OrderOf(orderId) ?? throw new ApiError(404, "Unknown order");
        var shop = ShopOf(order);
        var g = GroupOf(shop);
        var inOrder = order.Items.Select(i => i.ProductId).ToHashSet();
        var products = Data.Products
            .Where(p => p.ShopGroupId == shop.ShopGroupId && !inOrder.Contains(p.ProductId) && !shop.NotSold.Contains(p.ProductId))
            .OrderBy(p => (p.ProductId * 7919 + orderId) % 101).Take(4)
            .Select(p => ProductAnswer(p, g?.CurrencySymbol ?? "£")).ToList();
        return new { CheckoutInfluenceProducts = products };
    }

    public class ConfirmRequest
    {
        public long OrderId { get; set; }
        public string OrderToken { get; set; }
        public string UserToken { get; set; }
        public string Token { get; set; }
        public string Username { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Postcode { get; set; }
        public string DeliveryInfo { get; set; }
        public string ContactName { get; set; }
        public string MobilePhone { get; set; }
        public string HomePhone { get; set; }
        public string VoucherCode { get; set; }
        public int SubstitutionOption { get; set; }
    }

    public string ConfirmOrder(ConfirmRequest r)
    {
        var user = Maybe(r.UserToken, r.Token, r.Username);
        var order = OrderOf(r.OrderId);
        if (order == null || order.OrderToken != r.OrderToken)
            return "Sorry, we could not find that order. Please check out again.";
        if (user == null) return "Please sign in to confirm your order.";
        if (order.UserId != null && order.UserId != user.UserId) return "Sorry, this order belongs to another account.";
        if (order.Paid || order.Status != OrderStatus.Cart && order.Status != OrderStatus.Pending)
            return $"Order {order.OrderId} has already been paid.";
        if (string.IsNullOrWhiteSpace(r.Address1) || string.IsNullOrWhiteSpace(r.Postcode))
            return "Please enter your delivery address.";
        var shop = ShopOf(order);
        var g = GroupOf(shop);
        var district = Outward(r.Postcode);
        if (!shop.Districts.Any(d => Outward(d) == district))
            return $"Sorry, {shop.Name} does not deliver to {district}.";
        Voucher voucher = null;
        if (!string.IsNullOrWhiteSpace(r.VoucherCode))
        {
            voucher = Data.Vouchers.FirstOrDefault(v => string.Equals(v.Code, r.VoucherCode.Trim(), StringComparison.OrdinalIgnoreCase));
            if (voucher == null) return $"Sorry, the voucher code {r.VoucherCode.Trim()} is not valid.";
        }
        order.UserId = user.UserId;
        order.Address1 = r.Address1.Trim();
        order.Address2 = r.Address2 ?? "";
        order.Address3 = r.Address3 ?? "";
        order.Address4 = r.Address4 ?? "";
        order.Postcode = r.Postcode.Trim().ToUpperInvariant();
        order.DeliveryInfo = r.DeliveryInfo ?? "";
        order.ContactName = string.IsNullOrWhiteSpace(r.ContactName) ? user.Name : r.ContactName;
        order.MobilePhone = r.MobilePhone ?? "";
        order.HomePhone = r.HomePhone ?? "";
        order.VoucherCode = voucher?.Code ?? "";
        order.SubstitutionOption = r.SubstitutionOption;
        (order.Latitude, order.Longitude) = Locate(order.Postcode, order.Address1, shop);
        var sub = order.SubTotal;
        order.DeliveryCost = Fee(g, sub);
        order.Discount = Math.Min(user.Credit + (voucher?.Amount ?? 0), sub);
        order.Status = OrderStatus.Pending;
        AddMessage(user, $"Order {order.OrderId} confirmed",
            $"Your order from {shop.Name} to {order.Address1}, {order.Postcode} comes to {Money(g.CurrencySymbol, order.Total)}" +
            (voucher != null ? $" with voucher {voucher.Code}" : "") +
            $". It is waiting for payment. Your delivery pin is {order.Pin}.");
        return "OK";
    }

    // ---------------------------------------------------------------- api/OrderService: tracking, profile

    static string StatusText(Order o, User driver) => o.Status switch
    {
        OrderStatus.Cart => "Not checked out yet",
        OrderStatus.Pending => "Waiting for payment",
        OrderStatus.Ordered => "Paid. Finding a driver for your order.",
        OrderStatus.Confirmed => $"{driver?.FirstName ?? "Your driver"} is shopping for your order.",
        OrderStatus.Shipped => $"Delivered at {o.DeliveredUtc?.ToLocalTime():HH:mm}",
        OrderStatus.Cancelled => "Cancelled",
        _ => o.Status.ToString(),
    };

    public object OrderTracking(string userToken, string username, long orderId, string orderToken)
    {
        var user = Maybe(userToken, username);
        Order order;
        if (orderId != 0)
        {
            order = OrderOf(orderId);
            var allowed = order != null && (user != null && order.UserId == user.UserId ||
                          !string.IsNullOrEmpty(orderToken) && order.OrderToken == orderToken);
            if (!allowed) throw new ApiError(user == null ? 401 : 404, "Unknown order");
            user ??= Data.Users.FirstOrDefault(u => u.UserId == order.UserId);
        }
        else
        {
            if (user == null) throw new ApiError(401);
            order = Data.Orders.Where(o => o.UserId == user.UserId).OrderByDescending(o => o.CreatedUtc).FirstOrDefault();
        }
        var recent = user == null ? new List<object>() : Data.Orders.Where(o => o.UserId == user.UserId)
            .OrderByDescending(o => o.CreatedUtc).Select(o =>
            {
                var s = ShopOf(o);
                var sym = GroupOf(s)?.CurrencySymbol ?? "£";
                return (object)new
                {
                    Icon = o.Status == OrderStatus.Shipped ? "icon_delivered.png" : o.Status == OrderStatus.Cancelled ? "icon_cancelled.png" : "icon_order.png",
                    Orderid = o.OrderId, OrdertimestampUtc = o.CreatedUtc, Summary1 = s?.Name,
                    Summary2 = $"{o.Items.Count} items, {Money(sym, o.Total)}",
                    Summary3 = StatusText(o, Data.Users.FirstOrDefault(u => u.UserId == o.DriverId)),
                    Summary4 = string.Join(", ", new[] { o.Address1, o.Postcode }.Where(x => !string.IsNullOrEmpty(x))),
                    Title = $"Order {o.OrderId}",
                };
            }).ToList();
        if (order == null)
            return new { AppSubTitle = (string)null, MainTitle = "You have no orders yet", MapPins = new List<object>(), OrderStatus = "", RecentOrders = recent, SubTitle = "", TrackingUrl = "" };
        var shop = ShopOf(order);
        var driver = Data.Users.FirstOrDefault(u => u.UserId == order.DriverId);
        var pins = new List<object> { new { Icon = "shop.png", Lat = shop.Latitude, Lng = shop.Longitude, Size = 40, Title = shop.Name } };
        if (order.Latitude != 0 || order.Longitude != 0)
            pins.Add(new { Icon = "home.png", Lat = order.Latitude, Lng = order.Longitude, Size = 40, Title = "Delivery address" });
        var trackingUrl = "";
        if (driver?.Latitude != null && order.Status == OrderStatus.Confirmed)
        {
            pins.Add(new { Icon = "driver.png", Lat = driver.Latitude.Value, Lng = driver.Longitude.Value, Size = 40, Title = driver.FirstName });
            var km = Km(driver.Latitude.Value, driver.Longitude.Value, order.Latitude, order.Longitude);
            trackingUrl = MessageUrl($"Order {order.OrderId}",
                $"{driver.FirstName} is at {driver.Latitude.Value.ToString("0.0000", Inv)}, {driver.Longitude.Value.ToString("0.0000", Inv)}, {km.ToString("0.0", Inv)} km from you.");
        }
        return new
        {
            AppSubTitle = (string)null, MainTitle = $"Order {order.OrderId} from {shop.Name}", MapPins = pins,
            OrderStatus = order.Status.ToString().ToLowerInvariant(), RecentOrders = recent,
            SubTitle = StatusText(order, driver), TrackingUrl = trackingUrl,
        };
    }

    public object Profile(string userToken, string username)
    {
        var user = Need(userToken, username);
        return new { user.Credit, CreditDisplay = Money(user.Credit), user.Rating };
    }

    // ---------------------------------------------------------------- api/Messages

    public object MessageList(string token)
    {
        var user = Need(token);
        return new
        {
            Messages = Data.Messages.Where(m => m.UserId == user.UserId && m.Status != 3)
                .OrderByDescending(m => m.MessageId)
                .Select(m => new { m.MessageId, Username = user.Email, m.Title, m.Summary, m.Url, m.Status }).ToList(),
        };
    }

    public bool SetMessageStatus(string token, long messageId, short status)
    {
        var user = Need(token);
        var m = Data.Messages.FirstOrDefault(x => x.MessageId == messageId && x.UserId == user.UserId)
                ?? throw new ApiError(404, "Unknown message");
        m.Status = status;
        return true;
    }
}

// Replacement of the Ixdavo back end (a stand-in for the real server).
// What the driver routes (api/DriverService, the receipt upload and the location sender) compute.
// An order is offered to drivers once it is paid and has no driver; its invite id is the order id.
using System.Text.Json;

namespace Ixdavo.Server;

public partial class Store
{
    User NeedDriver(params string[] tokens)
    {
        var user = Need(tokens);
        if (!user.IsDriver) throw new ApiError(403, "Not a driver");
        return user;
    }

    static bool WaitsForDriver(Order o) =>
        o.Paid && o.DriverId == null && o.Status != OrderStatus.Cancelled && o.Status != OrderStatus.Shipped;

    bool OfferedTo(Order o, User driver) =>
        WaitsForDriver(o) && !driver.RejectedOrders.Contains(o.OrderId) && driver.RejectAllDate != DateTime.Now.Date;

    void AnnounceToDrivers(Order o)
    {
        var shop = ShopOf(o);
        Hub.Publish(Data.DriversChannel, Push("New delivery invite",
            $"{o.Items.Count} items from {shop?.Name} to {Outward(o.Postcode)}", "drivers", o.OrderId.ToString()));
    }

    /// <summary>The point given, else the driver's last known position.</summary>
    static (double, double)? From(User driver, double lat, double lng)
    {
        if (lat != 0 || lng != 0) return (lat, lng);
        if (driver.Latitude != null && driver.Longitude != null) return (driver.Latitude.Value, driver.Longitude.Value);
        return null;
    }

    decimal Pay(Order o)
    {
        var g = GroupOf(ShopOf(o));
        return g == null ? 0 : g.DriverPay + g.DriverPayPerItem * o.Items.Count;
    }

    string Sym(Order o) => GroupOf(ShopOf(o))?.CurrencySymbol ?? "£";

    Dictionary<string, object> Invite(Order o, User driver, double lat, double lng)
    {
        var shop = ShopOf(o);
        var from = From(driver, lat, lng);
        var deliverBy = o.DeliverByUtc.ToLocalTime();
        return new Dictionary<string, object>
        {
            ["DeliverBy"] = $"Deliver by {deliverBy:HH:mm}",
            ["DeliveryDate"] = o.DeliverByUtc,
            ["Detail"] = $"{o.Items.Count} items from {shop.Name} to {Outward(o.Postcode)}",
            ["Distance"] = from == null ? "" : $"{Km(from.Value.Item1, from.Value.Item2, shop.Latitude, shop.Longitude):0.0} km",
            ["Driverinviteid"] = o.OrderId,
            ["InviteType"] = 0,
            ["Label"] = $"Order {o.OrderId}: {shop.Name}",
            ["OrderID"] = o.OrderId,
            ["OrderStatus"] = (short)o.Status,
            ["OrderTaken"] = o.DriverId != null && o.DriverId != driver.UserId,
            ["Payamount"] = Pay(o),
        };
    }

    // ---------------------------------------------------------------- invites

    public object DeliveryInvites(string token, double lat, double lng)
    {
        var driver = NeedDriver(token);
        return Data.Orders.Where(o => OfferedTo(o, driver)).OrderBy(o => o.CreatedUtc)
            .Select(o => Invite(o, driver, lat, lng)).ToList();
    }

    public object InviteDetails(string token, long orderId, double lat, double lng)
    {
        var driver = NeedDriver(token);
        var o = OrderOf(orderId) ?? throw new ApiError(404, "Unknown order");
        var shop = ShopOf(o);
        var d = Invite(o, driver, lat, lng);
        var from = From(driver, lat, lng);
        d["BackgroundColor"] = (bool)d["OrderTaken"] ? "#CCCCCC" : "#FF7F00";
        d["Direction"] = from == null ? "" : Compass(from.Value.Item1, from.Value.Item2, shop.Latitude, shop.Longitude);
        d["Items"] = o.Items.Count;
        d["Latitude"] = o.Latitude;
        d["Longitude"] = o.Longitude;
        d["MapIsVisible"] = o.Latitude != 0 || o.Longitude != 0;
        d["Notes"] = o.DeliveryInfo;
        d["Pay"] = Money(Sym(o), Pay(o));
        d["ShopLatitude"] = shop.Latitude;
        d["ShopLongitude"] = shop.Longitude;
        return d;
    }

    public bool InviteReceived(string token, long inviteId)
    {
        var driver = NeedDriver(token);
        var o = OrderOf(inviteId);
        if (o == null || !OfferedTo(o, driver)) return false;
        driver.ReceivedInvites.Add(inviteId);
        return true;
    }

    public object Accept(string token, long orderId)
    {
        var driver = NeedDriver(token);
        var o = OrderOf(orderId);
        string message;
        if (o == null) message = $"Sorry, order {orderId} was not found.";
        else if (o.DriverId == driver.UserId) message = $"Order {o.OrderId} is already yours.";
        else if (o.DriverId != null) message = $"Sorry, order {o.OrderId} has already been taken by another driver.";
        else if (!WaitsForDriver(o)) message = $"Sorry, order {o.OrderId} is no longer available.";
        else
        {
            o.DriverId = driver.UserId;
            o.Status = OrderStatus.Confirmed;
            driver.RejectedOrders.Remove(o.OrderId);
            message = $"Order {o.OrderId} is yours. Please shop at {ShopOf(o).Name} and deliver by {o.DeliverByUtc.ToLocalTime():HH:mm}.";
        }
        return new { Message = message };
    }

    public object Reject(string token, long orderId, int choice1)
    {
        var driver = NeedDriver(token);
        if (choice1 == 1)
        {
            driver.RejectAllDate = DateTime.Now.Date;
            return new { Message = "You will get no more invites today." };
        }
        var o = OrderOf(orderId);
        if (o == null) return new { Message = $"Sorry, order {orderId} was not found." };
        driver.RejectedOrders.Add(o.OrderId);
        return new { Message = $"You have turned down order {o.OrderId}." };
    }

    public bool Cancel(string token, long orderId)
    {
        var driver = NeedDriver(token);
        var o = OrderOf(orderId);
        if (o == null || o.DriverId != driver.UserId || o.Status == OrderStatus.Shipped || o.Status == OrderStatus.Cancelled)
            return false;
        o.DriverId = null;
        o.Status = OrderStatus.Ordered;
        driver.RejectedOrders.Add(o.OrderId);
        AnnounceToDrivers(o);
        return true;
    }

    // ---------------------------------------------------------------- assigned deliveries

    static string PublicPin(string pin) =>
        string.IsNullOrEmpty(pin) ? "" : pin.Length <= 2 ? new string('_', pin.Length) : pin[0] + new string('_', pin.Length - 2) + pin[^1];

    object DeliveryItem(OrderItem i, Order o, string shopName)
    {
        var p = ProductOf(i.ProductId);
        var sym = Sym(o);
        var line = Math.Round(i.Quantity * i.UnitPrice, 2);
        var qty = i.Quantity.ToString("0.##", Inv);
        return new
        {
            ItemName = p?.Name ?? "Product " + i.ProductId, ProductImage = p == null ? "" : ImageHost + p.Image,
            i.Quantity, PurchasedQuantity = i.PurchasedQuantity ?? i.Quantity, Confirmed = i.NewTotal != null,
            QuantityDisplay = p?.PriceByWeight == true ? $"{qty} {p.Unit}" : qty, Unit = p?.Unit ?? "each",
            NewTotalAmount = i.NewTotal, i.InStock, SubstitutiionName = i.SubstitutionName, ItemID = i.ItemId,
            MaxNewTotalPrice = Math.Round(line * 1.5m, 2), MaxSubstitutionPrice = Math.Round(line * 1.2m, 2),
            ObtainTotalPrice = i.RequireNewPrice, RequireNewPrice = i.RequireNewPrice,
            PriceEntryMessage = $"Enter the total price paid for {qty} {p?.Unit} of {p?.Name} (about {Money(sym, line)}).",
            SubstitutionMessage = $"A substitute may cost up to {Money(sym, Math.Round(line * 1.2m, 2))}.",
            OutOfStockMessage = $"Set out of stock if {shopName} has no {p?.Name}.",
            HeaderMessage = shopName,
            HelpMessage = i.RequireNewPrice ? "Sold loose: weigh it and enter the price on the receipt." : "",
        };
    }

    object Delivery(Order o, User driver)
    {
        var shop = ShopOf(o);
        var address = string.Join(", ", new[] { o.Address1, o.Address2, o.Address3, o.Address4, o.Postcode }
            .Where(x => !string.IsNullOrWhiteSpace(x)));
        var phone = string.IsNullOrEmpty(o.MobilePhone) ? o.HomePhone : o.MobilePhone;
        return new
        {
            o.OrderId, OrderItemsWarning = $"Delivery for customer from {shop.Name}", BackgroundColor = "#FF7F00",
            DeliverToCustomerIsVisible = true, Notes1 = "", Notes2 = "", Notes3 = "", Notes4 = "", Notes5 = "",
            DeliveryNotes = "", Label = $"Order {o.OrderId}: {o.ContactName}", DeliveryAddress = address,
            DeliveryPhone = phone, DeliveryPhoneLink = "tel:" + phone.Replace(" ", ""), OurPhone = Data.OurPhone,
            NavigateLink = FormattableString.Invariant($"geo:{o.Latitude},{o.Longitude}"), PublicPin = PublicPin(o.Pin),
            AllowCancel = true, DeliverBy = "Customer", Name = o.ContactName,
            Latitude = (decimal)o.Latitude, Longitude = (decimal)o.Longitude, Notes = o.DeliveryInfo,
            Detail = $"{o.Items.Count} items from {shop.Name}, deliver by {o.DeliverByUtc.ToLocalTime():HH:mm}",
            RequireReceipt = true, ReceiptCompulsory = true, ReceiptFilenames = string.Join(",", o.Receipts),
            ReceiptFilename = o.Receipts.LastOrDefault() ?? "", UploadMultipleReceipts = true,
            ShopOrderDetails = new[]
            {
                new
                {
                    o.OrderId, shop.ShopId, NavigateLink = FormattableString.Invariant($"geo:{shop.Latitude},{shop.Longitude}"),
                    OrderItems = o.Items.Select(i => DeliveryItem(i, o, shop.Name)).ToList(),
                    ShopAddress = shop.Address, ShopDetail = shop.Detail, ShopTitle = $"Shop at {shop.Name}",
                    ShopName = shop.Name, ShopLatitude = (decimal)shop.Latitude, ShopLongitude = (decimal)shop.Longitude,
                },
            },
        };
    }

    public object AllAssigned(string token)
    {
        var driver = NeedDriver(token);
        var a = Data.DriverAccuracy;
        return new
        {
            AssignedDeliveries = Data.Orders
                .Where(o => o.DriverId == driver.UserId && o.Status != OrderStatus.Shipped && o.Status != OrderStatus.Cancelled)
                .OrderBy(o => o.CreatedUtc).Select(o => Delivery(o, driver)).ToList(),
            a.AndroidAccuracy, a.IosAccuracy, a.WindowsPhoneAccuracy, a.MinimumBatteryLevelForThisAccuracy, a.AccuracyOnCharge,
            AppSettings = driver.Flags, RegisterChannels = Data.DriversChannel,
        };
    }

    // ---------------------------------------------------------------- completing a delivery

    public class CompleteRequest
    {
        public string Token { get; set; }
        public long Orderid { get; set; }
        public string Pin { get; set; }
        public string DeliveredTimeSpan { get; set; }
        public string Changes { get; set; }
        public string AppInfo { get; set; }
    }

    public class DriverChange
    {
        public long Itemid { get; set; }
        public decimal Value { get; set; }
        public string SubstitutionName { get; set; }
        public decimal Quantity { get; set; }
    }

    public object Complete(CompleteRequest r)
    {
        var driver = NeedDriver(r.Token);
        var o = OrderOf(r.Orderid);
        if (o == null || o.DriverId != driver.UserId)
            return new { Valid = false, Message = $"Order {r.Orderid} is not one of your deliveries" };
        if (o.Status == OrderStatus.Shipped)
            return new { Valid = false, Message = $"Order {o.OrderId} has already been delivered" };
        if (!string.IsNullOrEmpty(o.Pin) && (r.Pin ?? "").Trim() != o.Pin)
            return new { Valid = false, Message = "Incorrect pin" };
        List<DriverChange> changes;
        try
        {
            changes = string.IsNullOrWhiteSpace(r.Changes) ? new() : JsonSerializer.Deserialize<List<DriverChange>>(r.Changes, Api.Json) ?? new();
        }
        catch (JsonException)
        {
            return new { Valid = false, Message = "The item changes could not be read" };
        }
        foreach (var c in changes)
        {
            var item = o.Items.FirstOrDefault(i => i.ItemId == c.Itemid);
            if (item == null) continue;
            item.InStock = c.Value > 0;
            item.NewTotal = c.Value;
            item.SubstitutionName = c.SubstitutionName;
            item.PurchasedQuantity = c.Quantity;
        }
        var offset = TimeSpan.TryParse(r.DeliveredTimeSpan ?? "", Inv, out var ts) && ts <= TimeSpan.Zero ? ts : TimeSpan.Zero;
        o.DeliveredUtc = DateTime.UtcNow + offset;
        o.Status = OrderStatus.Shipped;
        o.DriverAppInfo = r.AppInfo ?? "";
        var shop = ShopOf(o);
        var customer = Data.Users.FirstOrDefault(u => u.UserId == o.UserId);
        var missing = o.Items.Count(i => !i.InStock);
        if (customer != null)
            AddMessage(customer, $"Order {o.OrderId} delivered",
                $"Your order from {shop.Name} was delivered by {driver.FirstName}. Final total {Money(Sym(o), o.Total)}" +
                (missing > 0 ? $"; {missing} items were out of stock and are not charged." : "."));
        return new { Valid = true, Message = $"Order {o.OrderId} is complete. Final total {Money(Sym(o), o.Total)}." };
    }

    // ---------------------------------------------------------------- device state, receipts

    public bool PhoneHome(string token, string deviceId, string info)
    {
        var user = Need(token);
        user.DeviceId = deviceId;
        user.DeviceInfo = info;
        return true;
    }

    public bool ReceiveLocation(string token, double lat, double lng, double? accuracy, double? heading, int? battery = null, int? secondsLeft = null)
    {
        var user = Need(token);
        user.Latitude = lat;
        user.Longitude = lng;
        user.Accuracy = accuracy;
        user.Heading = heading;
        if (battery != null) user.BatteryPercent = battery;
        if (secondsLeft != null) user.SecondsLeft = secondsLeft;
        user.LocationUtc = DateTime.UtcNow;
        return true;
    }

    public class SendLocation
    {
        public string Token { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public double? Heading { get; set; }
        public int SecondsLeft { get; set; }
        public int Batterypercent { get; set; }
    }

    public bool UploadImage(string token, long orderId, string localFilename, int uploadType, byte[] bytes)
    {
        var driver = NeedDriver(token);
        var o = OrderOf(orderId);
        if (o == null || o.DriverId != driver.UserId || bytes == null || bytes.Length == 0) return false;
        var name = Path.GetFileName((localFilename ?? "").Replace('\\', '/'));
        name = new string(name.Select(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == '_' ? ch : '_').ToArray());
        if (name.Trim('.', '_').Length == 0) name = "receipt.jpg";
        var file = $"{o.OrderId}-{o.Receipts.Count + 1}-{uploadType}-{name}";
        Directory.CreateDirectory(DataDir);
        File.WriteAllBytes(Path.Combine(DataDir, file), bytes);
        o.Receipts.Add(file);
        return true;
    }
}

// Replacement of the Ixdavo back end (a stand-in for the real server).
// ASP.NET Core minimal API with the routes the app's clients call (AuthService, OrderService,
// DriverService, Messages, receipts, the location sender, PubNub). State lives in memory,
// loaded from seed.json (or --seed PATH); receipts go to --data DIR (default a temp folder).
// Listens on --urls (default http://127.0.0.1:5080).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdavo.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.Services.ConfigureHttpJsonOptions(o => Api.Configure(o.SerializerOptions));

var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var dataDir = builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "ixdavo-server-" + Environment.ProcessId);
var seedOptions = new JsonSerializerOptions(Api.Json) { Converters = { new JsonStringEnumConverter() } };
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), seedOptions);
var hub = new PubSub();
var store = new Store(seed, hub, Path.GetFullPath(dataDir));
store.AnnounceWaitingOrders();

var app = builder.Build();
if (string.IsNullOrEmpty(builder.Configuration["urls"]) && string.IsNullOrEmpty(builder.Configuration["ASPNETCORE_URLS"]))
    app.Urls.Add("http://127.0.0.1:5080");

// Each request is logged (method, path and query); an ApiError becomes its status code; a body
// that is not JSON is a 400.
app.Use(async (context, next) =>
{
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
    try { await next(context); }
    catch (ApiError e) when (!context.Response.HasStarted) { context.Response.StatusCode = e.Status; await context.Response.WriteAsync(e.Message); }
    catch (JsonException e) when (!context.Response.HasStarted) { context.Response.StatusCode = 400; await context.Response.WriteAsync(e.Message); }
});

IResult Run(Func<object> work)
{
    object answer;
    lock (store.Gate) answer = work();
    return answer == null ? Results.Text("null", "application/json") : Results.Json(answer, Api.Json);
}

string Q(HttpContext c, string name) => c.Request.Query[name].FirstOrDefault() ?? "";
long L(HttpContext c, string name) => long.TryParse(Q(c, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
int I(HttpContext c, string name) => (int)L(c, name);
int? NI(HttpContext c, string name) => int.TryParse(Q(c, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
double D(HttpContext c, string name) => Api.Double(Q(c, name)) ?? 0;
double? ND(HttpContext c, string name) => Api.Double(Q(c, name));

// ---------------------------------------------------------------- api/AuthService
app.MapPost("api/AuthService/Authenticate", async (HttpContext c) =>
{
    var b = await Api.Body<Store.AuthRequest>(c);
    return Run(() => store.Authenticate(b));
});
app.MapPost("api/AuthService/Register", async (HttpContext c) =>
{
    var b = await Api.Body<Store.AuthRequest>(c);
    return Run(() => store.Register(b));
});
app.MapPost("api/AuthService/ForgottenPassword", async (HttpContext c) =>
{
    var b = await Api.Body<Store.AuthRequest>(c);
    return Run(() => store.ForgottenPassword(b));
});

// ---------------------------------------------------------------- api/OrderService
const string os = "api/OrderService/";
app.MapGet(os + "ShopSearch", (HttpContext c) => Run(() => store.ShopSearch(Q(c, "postcode"))));
app.MapGet(os + "ShopSearchPosition", (HttpContext c) => Run(() => store.ShopSearchPosition(D(c, "latitude"), D(c, "longitude"))));
app.MapGet(os + "ShopByName", (HttpContext c) => Run(() => store.ShopByName(Q(c, "name"))));
app.MapGet(os + "AreaPins", (HttpContext c) => Run(() => store.AreaPins(D(c, "latitude"), D(c, "longitude"), D(c, "radiuskm"), $"{c.Request.Scheme}://{c.Request.Host}/")));
app.MapGet(os + "Categories", (HttpContext c) => Run(() => store.Categories(I(c, "shopgroupId"))));
app.MapGet(os + "Products", (HttpContext c) => Run(() =>
    store.Products(I(c, "shopgroupId"), NI(c, "categoryid"), NI(c, "subcategoryid"), Q(c, "search"), NI(c, "page") ?? 1)));
app.MapPost(os + "CartInfo", async (HttpContext c) =>
{
    var b = await Api.Body<Store.CartRequest>(c);
    return Run(() => store.CartInfo(b));
});
app.MapPost(os + "PlaceOrder", async (HttpContext c) =>
{
    var b = await Api.Body<Store.CartRequest>(c);
    return Run(() => store.PlaceOrder(b));
});
app.MapGet(os + "OrderDetailsInfo", (HttpContext c) =>
    Run(() => store.OrderDetailsInfo(L(c, "orderid"), Q(c, "userToken"), Q(c, "username"))));
app.MapGet(os + "LookupPostcode", (HttpContext c) => Run(() => store.LookupPostcode(Q(c, "postcode"))));
app.MapPost(os + "ConfirmOrder", async (HttpContext c) =>
{
    var b = await Api.Body<Store.ConfirmRequest>(c);
    return Run(() => store.ConfirmOrder(b));
});
app.MapGet(os + "OrderTracking", (HttpContext c) =>
    Run(() => store.OrderTracking(Q(c, "userToken"), Q(c, "username"), L(c, "orderId"), Q(c, "ordertoken"))));
app.MapGet(os + "Profile", (HttpContext c) => Run(() => store.Profile(Q(c, "userToken"), Q(c, "username"))));

// ---------------------------------------------------------------- api/DriverService
const string ds = "api/DriverService/";
app.MapGet(ds + "DeliveryInvites", (HttpContext c) =>
    Run(() => store.DeliveryInvites(Q(c, "token"), D(c, "latitude"), D(c, "longitude"))));
app.MapGet(ds + "InviteDetails", (HttpContext c) =>
    Run(() => store.InviteDetails(Q(c, "token"), L(c, "orderid"), D(c, "latitude"), D(c, "longitude"))));
app.MapGet(ds + "InviteReceived", (HttpContext c) => Run(() => store.InviteReceived(Q(c, "token"), L(c, "inviteid"))));
app.MapGet(ds + "AcceptDeliveryWithMessage", (HttpContext c) => Run(() => store.Accept(Q(c, "token"), L(c, "orderid"))));
app.MapGet(ds + "RejectDeliveryChoice", (HttpContext c) =>
    Run(() => store.Reject(Q(c, "token"), L(c, "orderid"), I(c, "choice1"))));
app.MapGet(ds + "CancelDelivery", (HttpContext c) => Run(() => store.Cancel(Q(c, "token"), L(c, "orderid"))));
app.MapGet(ds + "AllAssignedDeliveryDetails", (HttpContext c) => Run(() => store.AllAssigned(Q(c, "token"))));
app.MapPost(ds + "CompleteDeliveryWithTimespan", async (HttpContext c) =>
{
    var b = await Api.Body<Store.CompleteRequest>(c);
    return Run(() => store.Complete(b));
});
app.MapGet(ds + "PhoneHome", (HttpContext c) => Run(() => store.PhoneHome(Q(c, "token"), Q(c, "deviceid"), Q(c, "info"))));
app.MapGet(ds + "ReceiveLocation", (HttpContext c) => Run(() =>
    store.ReceiveLocation(Q(c, "token"), D(c, "latitude"), D(c, "longitude"), ND(c, "accuracy"), ND(c, "heading"))));

// ---------------------------------------------------------------- api/Messages
app.MapGet("api/Messages/User/{token}/List", (string token) => Run(() => store.MessageList(token)));
app.MapDelete("api/Messages/User/{token}/Message/{id:long}", (string token, long id) =>
    Run(() => store.SetMessageStatus(token, id, 3)));
app.MapPost("api/Messages/User/{token}/Message/{id:long}/Read", (string token, long id) =>
    Run(() => store.SetMessageStatus(token, id, 2)));

// ---------------------------------------------------------------- receipts and location sender
app.MapPost("api/TransferService/UploadImage", async (HttpContext c) =>
{
    byte[] bytes = null;
    if (c.Request.HasFormContentType)
    {
        var form = await c.Request.ReadFormAsync();
        var file = form.Files.GetFile("receipt") ?? form.Files.FirstOrDefault();
        if (file != null)
        {
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            bytes = ms.ToArray();
        }
    }
    return Run(() => store.UploadImage(Q(c, "token"), L(c, "orderId"), Q(c, "localFilename"), I(c, "uploadType"), bytes));
});
app.MapPost("Services/Mobile.asmx/SetLocationAndBattery", async (HttpContext c) =>
{
    var b = await Api.Body<Store.SendLocation>(c);
    // The location sender reads the answer body: an unknown token gets false, nothing stored.
    return Run(() =>
    {
        try { return store.ReceiveLocation(b.Token, b.Latitude, b.Longitude, b.Accuracy, b.Heading, b.Batterypercent, b.SecondsLeft); }
        catch (ApiError e) when (e.Status == 401) { return false; }
    });
});

// ---------------------------------------------------------------- PubNub replacement
app.MapPost("pubnub/publish/{channel}", async (string channel, HttpContext c) =>
{
    using var doc = await JsonDocument.ParseAsync(c.Request.Body);
    return Results.Json(new { Timetoken = hub.Publish(channel, doc.RootElement) }, Api.Json);
});
app.MapGet("pubnub/subscribe", async (HttpContext c) =>
{
    var channels = Api.Channels(Q(c, "channels"));
    return Results.Json(await hub.Subscribe(channels, L(c, "timetoken"), c.RequestAborted), Api.Json);
});
app.MapGet("pubnub/push/{deviceId}", (string deviceId) => Results.Json(hub.PushChannels(deviceId), Api.Json));
app.MapPost("pubnub/push/{deviceId}/add", (string deviceId, HttpContext c) =>
{
    hub.ChangePush(deviceId, Api.Channels(Q(c, "channels")), true);
    return Results.Json(true, Api.Json);
});
app.MapPost("pubnub/push/{deviceId}/remove", (string deviceId, HttpContext c) =>
{
    hub.ChangePush(deviceId, Api.Channels(Q(c, "channels")), false);
    return Results.Json(true, Api.Json);
});

app.Run();

namespace Ixdavo.Server
{
    /// <summary>JSON settings and request helpers shared by the routes.</summary>
    public static class Api
    {
        /// <summary>Property names exactly as in the client classes; reading ignores case.</summary>
        public static readonly JsonSerializerOptions Json = Configure(new JsonSerializerOptions());

        public static JsonSerializerOptions Configure(JsonSerializerOptions o)
        {
            o.PropertyNamingPolicy = null;
            o.DictionaryKeyPolicy = null;
            o.PropertyNameCaseInsensitive = true;
            o.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            o.ReadCommentHandling = JsonCommentHandling.Skip;
            o.AllowTrailingCommas = true;
            o.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            return o;
        }

        /// <summary>The JSON body as T; an empty body or JSON null gives a new T.</summary>
        public static async Task<T> Body<T>(HttpContext c) where T : new()
        {
            using var reader = new StreamReader(c.Request.Body);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return new T();
            return JsonSerializer.Deserialize<T>(text, Json) ?? new T();
        }

        /// <summary>A double written with a '.' or, by a client in another culture, a ','.</summary>
        public static double? Double(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            const NumberStyles style = NumberStyles.Float;
            if (double.TryParse(text, style, CultureInfo.InvariantCulture, out var v)) return v;
            if (double.TryParse(text.Replace(',', '.'), style, CultureInfo.InvariantCulture, out v)) return v;
            return null;
        }

        public static string[] Channels(string list) =>
            list.Split(',', StringSplitOptions.RemoveEmptyEntries);
    }
}

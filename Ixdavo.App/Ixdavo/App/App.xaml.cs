/*
 * Builds the app's root navigation page around the welcome page, gives its navigation to the
 * navigation controller, and wires message subscriptions that change the page transition and show
 * error alerts. On start it registers an app link entry and, on Android, starts AppCenter
 * analytics and crash reporting. An incoming app link under the expected base address with an
 * /order path and a shopname query looks up that shop. It then copies the shop's identifiers into
 * the shared order view model and pushes the order page. On resume it sends an OnResume message
 * after a short pause.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Ixdavo.App.Interfaces;
using TransitionNavigationPage.Controls;
using TransitionNavigationPage.Enums;
using IxriLia.App;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Orders;
using IxriLia.App.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace Ixdavo.App
{
    public class App : Application
    {
        private readonly INavigationController _navigationController;
        /// <summary>
        /// Receives the shop identifiers from an order app link before the order page is pushed.
        /// </summary>
        private readonly OrderPageViewModel _orderPageViewModel;
        private readonly IOrderProvider _orderProvider;

        public static int ScreenWidth;
        public static int ScreenHeight;

        public App(MainMasterDetailPage welcomePage, INavigationController navigationController,
            IServiceController serviceController, IAlertController alertController,
            OrderPageViewModel orderPageViewModel, IOrderProvider orderProvider)
        {
            _navigationController = navigationController;
            _orderPageViewModel = orderPageViewModel;
            _orderProvider = orderProvider;

            // Service registration runs first, before the root page and any message subscriptions
            // are created.
            serviceController.Register();

            var rootPage = new TransitionNavigationPage.Controls.TransitionNavigationPage(welcomePage);
            // NavigationController.GetPage sends this message before building each page:
            // TransitionType.None for OrderMasterDetailsPage and SlideFromLeft for all others.
            // Setting it here means the next push on the root page uses that transition.
            MessagingHelper.Subscribe<object, object>(this, MessagingHelper.Message.ChangePageTransition,
                (sender, arg) =>
                {
                    if (rootPage != null)
                    {
                        // The payload is unboxed to TransitionType, so a payload of any other type
                        // throws InvalidCastException inside the handler.
                        rootPage.TransitionType = (TransitionType)arg;
                    }
                });

            rootPage.BarBackgroundColor = Color.FromHex("222");
            rootPage.BarTextColor = Color.White;
            // Every NavigationController method works on this Navigation, so it must be assigned
            // before any navigation call or message is handled.
            navigationController.Navigation = rootPage.Navigation;
            MainPage = rootPage;

            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.ShowErrorMessage, (o, message) =>
            {
                alertController.ShowMessage(message);
            });
        }

        /// <summary>
        /// Waits two seconds, then delegates; the controller handles "drivers" and
        /// "messages-&lt;id&gt;" values and ignores any others.
        /// </summary>
        public async Task PushNotificationPage(string page)
        {
            await Task.Delay(2000);
            await _navigationController.PushNotificationPage(page);
        }

        /// <summary>
        /// Registers one app link entry whose key/value pairs carry content type, app name and
        /// company metadata.
        /// </summary>
        private void CreateDeepLinks()
        {
            var appNameAddress = "http://www.ixdavo.example/";
            var deepLinkEntry = new AppLinkEntry
            {
                Title = "Ixdavo Order",
                Description = "Ixdavo Order Page",
                AppLinkUri = new Uri(appNameAddress, UriKind.RelativeOrAbsolute),
                IsLinkActive = true,
                Thumbnail = ImageSource.FromFile("ixdavo_icon.png")
            };
            deepLinkEntry.KeyValues.Add("contentType", "Order");
            deepLinkEntry.KeyValues.Add("appName", "Ixdavo");
            deepLinkEntry.KeyValues.Add("companyName", "Sample Trading Ltd");
            Current.AppLinks.RegisterLink(deepLinkEntry);
        }

        public static int ScreenWidthDensityIndependent { get; set; }
        public static int ScreenHeightDensityIndependent { get; set; }

        protected override void OnResume()
        {
            base.OnResume();
            // Blocks the calling thread for 200 ms before broadcasting OnResume with an empty
            // string payload.
            Task.Delay(200).Wait();
            MessagingHelper.Send(this, MessagingHelper.Message.OnResume, "");
        }

        protected override void OnStart()
        {
            base.OnStart();
            CreateDeepLinks();
            // The comparison is against the literal platform string, so AppCenter is started only
            // on Android.
            if (Device.RuntimePlatform == "Android")
            {
                AppCenter.Start("android=<android-app-secret>;"+
                  "ios=<ios-app-secret>;" +
                  "uwp=<uwp-app-secret>", typeof(Analytics), typeof(Crashes));
            }
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            try
            {
                var baseUrl = "https://www.ixdavo.example/";

                // The whole URI is lowercased before the prefix test, so the scheme and host match
                // case-insensitively. Links outside the base return here and skip the base call at
                // the end.
                if (!uri.ToString().ToLowerInvariant().StartsWith(baseUrl))
                {
                    return;
                }

                // With no query, an empty collection is used so the shopname lookup yields null
                // and the order branch is skipped.
                var queryParams = string.IsNullOrEmpty(uri.Query) ? new System.Collections.Specialized.NameValueCollection() : HttpUtility.ParseQueryString(uri.Query);

                // Order?shopname=Shop%20Name
                if (uri.AbsolutePath.ToLower().StartsWith("/order") && queryParams["shopname"] != null)
                {
                    // ParseQueryString URL-decodes values, so shopname=Shop%20Name is looked up as
                    // "Shop Name".
                    var shop = await _orderProvider.GetShopByName(queryParams["shopname"]);
                    // An unknown shop leaves the view model untouched and no page is pushed.
                    if (shop != null)
                    {
                        _orderPageViewModel.ShopId = shop.ShopId;
                        _orderPageViewModel.ShopGroupId = shop.ShopGroupId;
                        _orderPageViewModel.ShopGroupDeliveryId = shop.ShopGroupDeliveryId;
                        _orderPageViewModel.CoverImage2 = shop.CoverImage2;
                        // Going through PageName makes GetPage send TransitionType.None, so the
                        // order page appears without a slide.
                        await _navigationController.PushNavigationPage(PageName.OrderMasterDetailsPage, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // This method is async void, so any exception is reported to AppCenter here rather
                // than escaping to the caller.
                Crashes.TrackError(ex);
            }

            base.OnAppLinkRequestReceived(uri);
        }
    }
}

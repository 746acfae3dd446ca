/*
 * Declares how the app moves between pages: pushing, popping, replacing the root and building
 * login pages. Destinations are named by PageName or passed as Page objects, and implementations
 * work through the settable Navigation property.
 */
using System.Threading.Tasks;
using IxriLia.App.Pages;
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Controllers
{
    public interface INavigationController
    {
        INavigation Navigation { get; set; }
        Task GoToPageAtRoot(PageName pageName);
        Task PushDriverPage(PageName pageName);
        Task PopToRootAsync(bool animated);
        Task PopAsync();
        Task PushDriverPage(Page page);
        Task ClearAllModal(INavigation navigation);
        Task PushNavigationPage(PageName pageName, bool animated);
        Task PushNavigationPage(Page page, bool animated);
        Page GetPage(PageName pageName);
        /// <summary>
        /// Each login page variant takes an action to run once login succeeds.
        /// </summary>
        Page GetLoginPage(System.Action successAction);
        Task GoToPageAtRoot(Page page);
        Page GetLoginPageWithDriverOptions(System.Action successAction);
        Page GetLoginPageWithRegister(System.Action successAction);
        Task PushNotificationPage(string page);
    }

    /// <summary>
    /// Keys that GetPage, PushDriverPage, PushNavigationPage and GoToPageAtRoot take to pick a
    /// destination.
    /// </summary>
    public enum PageName
    {
        Page1,
        Welcome,
        Login,
        Drivers,
        DeliveryItemsPage,
        OrderDetailsPage,
        OrderMasterDetailsPage,
        ShopSearch,
        ReceiptPhoto,
        DriverMenuPage,
        EnterPrice,
        Admin,
        EditPriceBox,
        OrderTracking,
        OrderCartPage,
        OrderHistoryPage,
        Profile,
        MyMessages
    }
}

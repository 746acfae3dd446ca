/*
 * Builds pages from a PageName through page factories and pushes, roots or pops them on the
 * INavigation assigned from outside. The constructor subscribes to three messages. Delivery
 * details push a delivery items page, GoToPageAtRoot with "drivers" resets to the drivers page,
 * and PushPage routes notification strings. Both push methods skip a page whose type matches the
 * top of the stack. GetPage broadcasts a transition type before building each page, which the App
 * applies to its root navigation page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TransitionNavigationPage.Enums;
using IxriLia.App.Data.Models;
using IxriLia.App.Helpers;
using IxriLia.App.Pages;
using IxriLia.App.ViewModels.Main;
using Xamarin.Forms;

namespace IxriLia.App.Controllers
{
    public class NavigationController : INavigationController
    {
        /// <summary>
        /// Loads and opens a specific message when a "messages-&lt;id&gt;" notification is routed.
        /// </summary>
        private readonly MyMessagesViewModel _myMessagesViewModel;

        public NavigationController(MyMessagesViewModel myMessagesViewModel)
        {
            _myMessagesViewModel = myMessagesViewModel;
            // Subscriptions are made once here and stay tied to this controller instance.
            SubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            MessagingHelper.Subscribe<ShopDeliveryDetails>(this, MessagingHelper.Message.DeliveryDetails, async (shopDetailsMenuItem, arg) =>
            {
                // The order and shop ids come from the message payload, and PushDriverPage drops
                // the push if a page of the same type is already on top.
                await PushDriverPage(new DeliveryItemsPageFactory().GetDefault(shopDetailsMenuItem.OrderId, shopDetailsMenuItem.ShopId));
            });

            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.GoToPageAtRoot, async (sender, arg) =>
            {
                // Only "drivers", matched case-insensitively, is acted on; any other value is
                // ignored.
                if (arg.ToLower() == "drivers")
                {
                    await GoToPageAtRoot(PageName.Drivers);
                }
            });

            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.PushPage, async (sender, arg) =>
            {
                await PushNotificationPage(arg);
            });
        }

        /// <summary>
        /// For example "Messages-42" pushes MyMessages, parses 42, reloads messages and opens
        /// message 42. "messages-abc" pushes the page but opens nothing. A null page throws on
        /// ToLower.
        /// </summary>
        public async Task PushNotificationPage(string page)
        {
            if (page.ToLower() == "drivers")
            {
                await PushDriverPage(PageName.Drivers);
            }
            else if (page.ToLower().StartsWith("messages-"))
            {
                await PushNavigationPage(PageName.MyMessages, true);

                long messageId;
                // Replace removes every occurrence of the prefix, and a failed parse skips loading
                // messages.
                if (long.TryParse(page.ToLower().Replace("messages-", ""), out messageId))
                {
                    await _myMessagesViewModel.GetMessages();
                    await _myMessagesViewModel.ViewMessage(messageId);
                }
            }
        }

        /// <summary>
        /// Assigned by the App from its root navigation page; all stack operations below depend on
        /// it.
        /// </summary>
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Clears modals, makes the page the new root, then pops everything above it. If the insert
        /// throws, the error is swallowed and the pop still runs. On an empty stack the page is
        /// simply pushed.
        /// </summary>
        public async Task GoToPageAtRoot(Page page)
        {
            // Remove any overlay pages.
            await ClearAllModal(Navigation);

            // Insert the new page in the navigation stack.
            if (Navigation.NavigationStack.Any())
            {
                try
                {
                    // Inserting before index 0 makes the new page the bottom of the stack, so
                    // popping to root reveals it.
                    Navigation.InsertPageBefore(page, Navigation.NavigationStack[0]);
                }
                catch
                {
                }
            }
            else
            {
                await Navigation.PushAsync(page);
            }

            // Animate to the new page, which will be the root.
            await PopToRootAsync(true);
        }

        public async Task GoToPageAtRoot(PageName pageName)
        {
            await GoToPageAtRoot(GetPage(pageName));
        }

        public async Task PushDriverPage(PageName pageName)
        {
            await PushDriverPage(GetPage(pageName));
        }

        public async Task PopAsync()
        {
            await Navigation.PopAsync();
        }

        public async Task PushDriverPage(Page page)
        {
            // Only types are compared, so a page of the same type with different data is not
            // pushed.
            if (Navigation.NavigationStack.LastOrDefault()?.GetType() == page.GetType())
            {
                return;
            }

            await Navigation.PushAsync(page);
        }

        public async Task PopToRootAsync(bool animated)
        {
            // For a stack of [root, DriversMasterDetailPage], the drivers page unsubscribes its
            // messaging and is removed directly without animation. Any other stack uses the normal
            // pop to root.
            if (Navigation.NavigationStack.Count == 2 && Navigation.NavigationStack[1] is DriversMasterDetailPage)
            {
                ((DriversMasterDetailPage)Navigation.NavigationStack[1]).UnsubscribeMessaging();
                Navigation.RemovePage(Navigation.NavigationStack[1]);
            }
            else
            {
                await Navigation.PopToRootAsync(animated);
            }
        }

        public Page GetPage(PageName pageName)
        {
            // Sent on every call, even when the built page is later dropped as a duplicate.
            MessagingHelper.Send<object, object>(this, MessagingHelper.Message.ChangePageTransition,
                pageName == PageName.OrderMasterDetailsPage ? TransitionType.None : TransitionType.SlideFromLeft);

            switch (pageName)
            {
                case PageName.Welcome:
                    return new MainPageFactory().GetDefault();

                case PageName.Admin:
                    return new AdminPageFactory().GetDefault();

                case PageName.OrderCartPage:
                    return new OrderCartPageFactory().GetDefault();

                case PageName.OrderDetailsPage:
                    return new OrderDetailsPageFactory().GetDefault();

                case PageName.OrderMasterDetailsPage:
                    return new OrderMasterDetailsPageFactory().GetDefault();

                case PageName.ShopSearch:
                    return new ShopSearchPageFactory().GetDefault();

                case PageName.Drivers:
                    return new DriverPageFactory().GetDefault();

                case PageName.DriverMenuPage:
                    return new DriverMenuPageFactory().GetDefault();

                case PageName.ReceiptPhoto:
                    return new ReceiptPhotoPageFactory().GetDefault();

                case PageName.EnterPrice:
                    return new EnterPricePageFactory().GetDefault();

                case PageName.EditPriceBox:
                    return new EditPriceBoxFactory().GetDefault();

                case PageName.OrderTracking:
                    return new OrderTrackingPageFactory().GetDefault();

                case PageName.OrderHistoryPage:
                    return new OrderHistoryPageFactory().GetDefault();

                case PageName.Profile:
                    return new ProfilePageFactory().GetDefault();

                case PageName.MyMessages:
                    return new MyMessagesPageFactory().GetDefault();
            }

            // Any PageName without a case above falls back to this page.
            return new Page1Factory().GetDefault();
        }

        /// <summary>
        /// The three login variants differ only in the builder chain: login without driver options,
        /// login with driver options, or register without driver options.
        /// </summary>
        public Page GetLoginPage(Action successAction)
        {
            return new LoginPageFactory().GetDefault(successAction).WithLogin().WithoutDriverOptions();
        }

        public Page GetLoginPageWithDriverOptions(Action successAction)
        {
            return new LoginPageFactory().GetDefault(successAction).WithLogin().WithDriverOptions();
        }

        public Page GetLoginPageWithRegister(Action successAction)
        {
            return new LoginPageFactory().GetDefault(successAction).WithRegister().WithoutDriverOptions();
        }

        public async Task PushNavigationPage(PageName pageName, bool animated)
        {
            await PushNavigationPage(GetPage(pageName), animated);
        }

        public async Task PushNavigationPage(Page page, bool animated)
        {
            if (Navigation.NavigationStack.LastOrDefault()?.GetType() == page.GetType())
            {
                return;
            }

            await Navigation.PushAsync(page, animated);
        }

        public async Task ClearAllModal(INavigation navigation)
        {
            // Remove all modals
            try
            {
                // The modal count is read once, and each pop is animated. An exception ends the
                // loop early and is swallowed.
                for (var i = navigation.ModalStack.Count; i > 0; i--)
                {
                    await navigation.PopModalAsync(true);
                }
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}

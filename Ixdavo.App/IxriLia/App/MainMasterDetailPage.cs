/*
 * Builds the main master-detail page, with a sidebar menu page as the master and a welcome page as
 * the detail. While the page is visible, the OpenMainSidebar and CloseMainSidebar messages open
 * and close the sidebar. These subscriptions are added in OnAppearing and removed in
 * OnDisappearing.
 */
using System;
using IxriLia.App.Base;
using IxriLia.App.Pages.Main;
using IxriLia.App.Helpers;
using IxriLia.App.Pages;
using Xamarin.Forms;

namespace IxriLia.App
{
    public class MainMasterDetailPage : MasterDetailPage
    {
        bool _firstLoad = true;

        public MainMasterDetailPage(MainSidebarMenuPage mainSidebarPage)
        {
            mainSidebarPage.Title = "Order";

            Master = mainSidebarPage;

            Title = "Order";
            Detail = new WelcomePageFactory().GetDefault();
            NavigationPage.SetTitleIcon(this, "logowhite320.png");
            NavigationPage.SetHasNavigationBar(this, false); //Android MD NPE protection
        }

        protected override void OnAppearing()
        {
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.OpenMainSidebar, ShowSidebar);
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.CloseMainSidebar, CloseSidebar);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnsubscribeMessaging();
            base.OnDisappearing();
        }

        /// <summary>
        /// Uses the same type arguments and messages as OnAppearing, so the handlers added there
        /// are the ones removed.
        /// </summary>
        public void UnsubscribeMessaging()
        {
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.OpenMainSidebar);
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.CloseMainSidebar);
        }

        private void ShowSidebar(object arg1, string arg2)
        {
            IsPresented = true;
        }

        private void CloseSidebar(object arg1, string arg2)
        {
            IsPresented = false;
        }
    }
}

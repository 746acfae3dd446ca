/*
 * Builds the order area as a master-detail page, with an order menu as the master and an order
 * page as the detail. A ShowOrderMenu message toggles the menu. While the page is visible,
 * ChangePage messages from category buttons or categories and HideSidebar messages close the menu.
 * The visibility-bound subscriptions are added in OnAppearing and removed in OnDisappearing, which
 * avoids duplicate handlers.
 */
using System;
using FormsControls.Base;
using IxriLia.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using IxriLia.App.ViewModels;
using IxriLia.App.Controllers;
using IxriLia.App.Model.Repository;
using IxriLia.App.Pages;

namespace IxriLia.App
{
    public class OrderMasterDetailPage : MasterDetailPage
    {
        private bool _firstLoad = true;

        public OrderMasterDetailPage(OrderMenuPage orderMenuPage)
        {
            Master = orderMenuPage;
            Title = "Order";
            Detail = new OrderPageFactory().GetDefault();

            // Subscribed once in the constructor rather than in OnAppearing, so
            // UnsubscribeMessaging does not remove it and it still toggles the menu while the page
            // is hidden. Any exception from setting IsPresented is ignored.
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.ShowOrderMenu, (sender, args) => { try { IsPresented = !IsPresented; } catch (Exception) { } });

            NavigationPage.SetHasNavigationBar(this, false); //Android MD NPE protection
            NavigationPage.SetBackButtonTitle(this, ""); //ios title protection
        }

        protected override void OnAppearing()
        {
            // Both ChangePage handlers only close the menu; they do not change the detail page.
            MessagingHelper.Subscribe<CategoryNavButton>(this, MessagingHelper.Message.ChangePage, NavigateTo);
            MessagingHelper.Subscribe<NavCategories>(this, MessagingHelper.Message.ChangePage, NavigateTo);
            MessagingHelper.Subscribe<object>(this, MessagingHelper.Message.HideSidebar, HideSidebar);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            UnsubscribeMessaging();
            base.OnDisappearing();
        }
        /// <summary>
        /// Removes only the three subscriptions made in OnAppearing; the ShowOrderMenu subscription
        /// stays.
        /// </summary>
        public void UnsubscribeMessaging()
        {
            MessagingHelper.Unsubscribe<CategoryNavButton>(this, MessagingHelper.Message.ChangePage);
            MessagingHelper.Unsubscribe<NavCategories>(this, MessagingHelper.Message.ChangePage);
            MessagingHelper.Unsubscribe<object>(this, MessagingHelper.Message.HideSidebar);
        }

        private void HideSidebar(object arg1, string arg2)
        {
            IsPresented = false;
        }

        private void NavigateTo(CategoryNavButton navButton, string arg)
        {
            IsPresented = false;
        }

        private void NavigateTo(NavCategories navButton, string arg)
        {
           IsPresented = false;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public IPageAnimation PageAnimation { get; } = new FadePageAnimation
        {
            Duration = AnimationDuration.Long,
        };
    }
}

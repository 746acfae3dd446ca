/*
 * Wraps Xamarin.Forms MessagingCenter so messages are named by the Message enum instead of free
 * strings. Each wrapper turns the enum member into its name with ToString and passes everything
 * else through unchanged. Delivery therefore still requires matching sender and argument types.
 */
using System;
using Xamarin.Forms;

namespace IxriLia.App.Helpers
{
    public class MessagingHelper
    {

        /// <summary>
        /// Member names become the message keys through ToString, so renaming a member changes the
        /// key.
        /// </summary>
        public enum Message
        {
            DeliveryDetails,
            DriverPageSelect,
            RefreshDriverMenu,
            EnterPrice,
            OutOfStock,
            ChangePage,
            Unfocus,
            ExecuteJavascript,
            ShowOrderMenu,
            GoToOrderDetailsPage,
            GoToShop,
            ZoomProductImage,
            InviteReceivedConfirmation,
            ToggleDriverSidebar,
            RefreshInviteMap,
            DriverLocationHelp,
            OnResume,
            Dialog,
            FocusSubstitutionName,
            FocusQuantity,
            FocusPrice,
            GoToPageAtRoot,
            OpenMainSidebar,
            CloseMainSidebar,
            FocusAddressPicker,
            AddToCart,
            RemoveFromCart,
            SearchProducts,
            PushPage,
            TransitionMessage,
            ChangePageTransition,
            RefreshOrderCategory,
            RecalculateBattery,
            DismissOrderBack,
            TestTwilio,
            MessageReceived,
            ShowErrorMessage,
            OrderExecuteJavascript,
            MoreDeliveryItemsLoaded,
            HideSidebar

        }

        /// <summary>
        /// Sends string arguments, empty by default, which reach only subscribers registered with
        /// Subscribe&lt;T&gt; and a string argument.
        /// </summary>
        public static void Send<T>(T sender, Message message, string args = "") where T : class
        {
            MessagingCenter.Send(sender, message.ToString(), args);
        }

        public static void Send<T, T2>(T sender, Message message, T2 args) where T : class
        {
            MessagingCenter.Send(sender, message.ToString(), args);
        }

        public static void Subscribe<T>(object subscriber, Message message, Action<T, string> func) where T : class
        {
            MessagingCenter.Subscribe(subscriber, message.ToString(), func);
        }

        /// <summary>
        /// Here T2 must be a class, though Send&lt;T, T2&gt; allows any type, so value-type
        /// arguments cannot be received through this wrapper.
        /// </summary>
        public static void Subscribe<T, T2>(object subscriber, Message message, Action<T, T2> func) where T : class where T2 : class
        {

            MessagingCenter.Subscribe(subscriber, message.ToString(), func);

        }

        /// <summary>
        /// Removes only subscriptions whose argument type is string. Subscriptions made with
        /// Subscribe&lt;T, T2&gt; for another T2 stay registered.
        /// </summary>
        public static void Unsubscribe<T>(object subscriber, Message message) where T : class
        {
            MessagingCenter.Unsubscribe<T, string>(subscriber, message.ToString());
        }

    }
}

/*
 * Code-behind for a messages page that slides in from the bottom and uses one view model both as
 * its binding context and for its actions. Each time the page appears, it hides the open message
 * and reloads the list. Tapping an entry marks it read, raises a change notice for "Messages" and
 * asks the view model to show it. A context menu item deletes the message by its id, and the web
 * view is made visible once it finishes navigating.
 */
using System;
using IxriLia.App.ViewModels.Main;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Controllers;

namespace IxriLia.App.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyMessagesPage
    {
        private readonly MyMessagesViewModel _myMessagesViewModel;
        private readonly INavigationController _navigationController;

        public MyMessagesPage(MyMessagesViewModel myMessagesViewModel)
        {
            PageAnimation = new FormsControls.Base.SlidePageAnimation()
            {
                Duration = FormsControls.Base.AnimationDuration.Normal,
                Type = FormsControls.Base.AnimationType.Push,
                Subtype = FormsControls.Base.AnimationSubtype.FromBottom
            };

            // The context is set before InitializeComponent, so the XAML bindings find the view
            // model already in place.
            BindingContext = myMessagesViewModel;
            _myMessagesViewModel = myMessagesViewModel;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // This runs before the base call, so every return to the page starts with no message
            // shown and a fresh list.
            _myMessagesViewModel.MessageVisible = false;
            _myMessagesViewModel.GetMessages();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        public FormsControls.Base.IPageAnimation PageAnimation { get; }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return;

            (sender as ListView).SelectedItem = null;

            var msg = e.Item as OrderService.Message;
            if (msg != null)
            {
                // The read status is set on the item itself, and the "Messages" notice lets bound
                // views redraw it before the message opens.
                msg.Status = OrderService.MessageStatus.Read;
                _myMessagesViewModel.NotifyProperty("Messages");
                await _myMessagesViewModel.ViewMessage(msg);
            }
        }

        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // The web view is shown only after its content has loaded.
            _myMessagesViewModel.MessageWebViewIsVisible = true;
        }

        private async void OnDelete(object sender, EventArgs e)
        {

            if (e == null)
                return;


            // The menu item's command parameter carries its message; any other parameter fails the
            // cast and nothing is deleted.
            var msg = (sender as MenuItem).CommandParameter as OrderService.Message;

            if (msg != null)
            {
                await _myMessagesViewModel.DeleteMessages(msg.MessageId);
            }
        }
    }
}

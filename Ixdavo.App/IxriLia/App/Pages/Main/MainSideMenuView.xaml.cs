/*
 * Side menu page that turns taps on its login, register and driver-login items into a request to
 * close the main sidebar, broadcast through MessagingHelper.
 */
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;

namespace IxriLia.App.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSideMenuView : ContentPage
    {
        readonly INavigationController _navigationController;


        public MainSideMenuView(WelcomeViewModel welcomeViewModel, INavigationController navigationController)
        {
            _navigationController = navigationController;
            // Must run before the recognizers are added, because the three tappable items are
            // built from the XAML here.
            InitializeComponent();

            LogIn.GestureRecognizers.Add(GetTapGestureRecogniser());
            Register.GestureRecognizers.Add(GetTapGestureRecogniser());
            DriverLogin.GestureRecognizers.Add(GetTapGestureRecogniser());
        }

        /// <summary>
        /// Each call builds a new recognizer, so every item gets its own instance.
        /// </summary>
        TapGestureRecognizer GetTapGestureRecogniser()
        {
            var recogniser = new TapGestureRecognizer();
            recogniser.Tapped += delegate 
                {
                    // Sends the close message with this page as sender and an empty string as its
                    // argument.
                    MessagingHelper.Send<object>(this, MessagingHelper.Message.CloseMainSidebar, "");
                };
            return recogniser;
        }
    }
}

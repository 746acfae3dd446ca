/*
 * Code-behind for a profile screen. The constructor builds the XAML-defined layout, sets a
 * slide-up entry animation and binds the page to the given profile view model. A button handler
 * shows a fixed message about credit through the alert controller passed in at construction.
 */
using System;
using FormsControls.Base;
using IxriLia.App.Controllers;
using IxriLia.App.ViewModels.Profile;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace IxriLia.App.Pages.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        private readonly ProfileViewModel _profileViewModel;
        private readonly IAlertController _alertController;
        private readonly OrderTrackingViewModel _orderTrackingViewModel;
        private readonly INavigationController _navigationController;

        public ProfilePage(ProfileViewModel profileViewModel, IAlertController alertController)
        {
            InitializeComponent();

            // PageAnimation has only a getter, so this slide-from-bottom push animation is fixed
            // once per page instance.
            PageAnimation = new SlidePageAnimation() { Duration = AnimationDuration.Normal, Type = AnimationType.Push, Subtype = AnimationSubtype.FromBottom };

            // Assigned after InitializeComponent so the XAML bindings resolve against this view
            // model.
            BindingContext = profileViewModel;
            _profileViewModel = profileViewModel;
            _alertController = alertController;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public IPageAnimation PageAnimation { get; }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        /// <summary>
        /// Uses the alert controller stored by the constructor, so a null alertController fails
        /// here with a NullReferenceException, not at construction.
        /// </summary>
        private void Button_OnClicked(object sender, EventArgs e)
        {
            _alertController.ShowMessage("Ixdavo Credit can be used as payment towards any Ixdavo order.  You have an option to spend this during checkout.");
        }
    }
}

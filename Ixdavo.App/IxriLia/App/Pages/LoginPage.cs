/*
 * Wraps a login view model in a page that fades in. The constructor gives the view model the
 * action to run on success and binds the page to it. The With methods change the shared view model
 * and return the same page so calls can be chained, for example new LoginPage(vm,
 * done).WithDriverOptions().WithRegister().
 */
using FormsControls.Base;
using Plugin.Settings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xfx;

namespace IxriLia.App.Pages
{
    public partial class LoginPage : ContentPage
    {
        private readonly ViewModels.LoginViewModel _loginViewModel;
        public LoginPage(ViewModels.LoginViewModel loginViewModel, Action successAction)
        {
            PageAnimation = new FadePageAnimation() { Duration = AnimationDuration.Medium, Subtype = AnimationSubtype.Default };
            _loginViewModel = loginViewModel;
            InitializeComponent();

            loginViewModel.SetSuccessAction(successAction);
            BindingContext = loginViewModel;
        }

        public LoginPage WithoutDriverOptions()
        {
            // Driver options and IsDriverPicker change together: hidden pairs with 0 and shown
            // pairs with 1.
            _loginViewModel.ShowDriverOptions = false;
            _loginViewModel.IsDriverPicker = 0;
            return this;
        }

        public LoginPage WithDriverOptions()
        {
            _loginViewModel.ShowDriverOptions = true;
            _loginViewModel.IsDriverPicker = 1;
            return this;
        }

        public LoginPage WithLogin()
        {
            // false selects the login fields; WithRegister passes true to select the registration
            // fields.
            _loginViewModel.RegistrationFields(false);
            return this;
        }
        public LoginPage WithRegister()
        {
            _loginViewModel.RegistrationFields(true);
            return this;
        }

        /// <summary>
        /// Left empty, so the start of the fade has no effect on the page.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Occurs when an animation finished being animated.
        /// </summary>
        /// <param name="isPopAnimation">If set to <c>true</c> this is a pop animation.</param>
        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        /// <summary>
        /// Gets the page animation.
        /// </summary>
        /// <value>The page animation.</value>
        public IPageAnimation PageAnimation
        {
            get;
        }
    }
}

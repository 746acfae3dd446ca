/*
 * Drives a combined sign-in and registration screen. Bound properties hold the form input, and one
 * flag switches the page between login fields and registration fields. Commands pass the input to
 * the authentication provider. Login and registration both end in AuthResponse, which on success
 * stores the returned token and email in the shared app settings, registers services, pops the
 * page and runs the action given through SetSuccessAction. Validation problems and failures are
 * reported through the alert controller, and InitPage runs from the constructor so the screen
 * starts in login mode with the driver picker at index 0.
 */
using System;

using System.Windows.Input;
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.Interfaces;
using IxriLia.App.Model.Authentication;
using IxriLia.App.Base;
using Xamarin.Forms;

namespace IxriLia.App.ViewModels
{
    public class LoginViewModel : BaseViewModel

    {
        private readonly IAlertController _alertController;
        private readonly IAuthenticationProvider _authenticationProvider;
        private readonly IServiceController _serviceController;
        private readonly INavigationController _navigationController;
        private readonly Model.Helpers.IAppSettings _settings;
        private string _email;
        private string _firstname;
        private int _isDriverPicker;
        private string _lastname;
        private string _mobilePhone;
        private string _pageTitle;
        private string _password;
        private string _password2;
        private string _postcode;
        private bool _showRegistrationFields;
        /// <summary>
        /// Starts as an empty action so AuthResponse can invoke it even when SetSuccessAction was
        /// never called.
        /// </summary>
        private Action _successAction = () => { };
        private bool _loading;
        private bool _showDriverOptions;


        public LoginViewModel(
            Model.Helpers.IAppSettings settings
            , IAlertController alertController
            , IAuthenticationProvider authenticationProvider
            , IServiceController serviceController
            , INavigationController navigationController
            )
        {
            _settings = settings;
            _alertController = alertController;
            _authenticationProvider = authenticationProvider;
            _serviceController = serviceController;
            _navigationController = navigationController;
            InitPage();
        }

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool ShowDriverOptions
        {
            get { return _showDriverOptions; }
            set { SetProperty(ref _showDriverOptions, value); }
        }

        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        public string Password2
        {
            get { return _password2; }
            set { SetProperty(ref _password2, value); }
        }

        public string FirstName
        {
            get { return _firstname; }
            set { SetProperty(ref _firstname, value); }
        }

        public string LastName
        {
            get { return _lastname; }
            set { SetProperty(ref _lastname, value); }
        }

        public string Postcode
        {
            get { return _postcode; }
            set { SetProperty(ref _postcode, value); }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set { SetProperty(ref _mobilePhone, value); }
        }

        public bool ShowRegistrationFields
        {
            get { return _showRegistrationFields; }
            set { SetProperty(ref _showRegistrationFields, value); }
        }

        /// <summary>
        /// Always the inverse of ShowRegistrationFields, so exactly one of the two field groups is
        /// shown; it is marked as depending on that property.
        /// </summary>
        [DependsUpon(nameof(ShowRegistrationFields))]
        public bool ShowLoginFields
        {
            get
            {
                return !ShowRegistrationFields;
            }
        }

        public int IsDriverPicker
        {
            get { return _isDriverPicker; }
            set { SetProperty(ref _isDriverPicker, value); }
        }

        [DependsUpon(nameof(IsDriverPicker))]
        public bool IsDriver
        {
            // Picker index 1 counts as driver; any other index, including the 0 set by InitPage,
            // does not.
            get { return _isDriverPicker == 1; }
        }

        /// <summary>
        /// Being an expression-bodied property, each read creates a new Command. Loading is raised
        /// here and cleared inside AuthResponse once the login result arrives.
        /// </summary>
        public ICommand LoginCommand => new Command(async () =>
        {
            Loading = true;
            AuthResponse(await _authenticationProvider.TryLogin(Email, Password));
        });

        public string PageTitle
        {
            get { return _pageTitle; }
            set { SetProperty(ref _pageTitle, value); }
        }

        public ICommand RegisterCommand => new Command(async () =>
        {

            // The first press only reveals the registration fields and retitles the page; the
            // registration request is sent on a later press, when the fields are already showing.
            if(!ShowRegistrationFields)
            {
                RegistrationFields(true);
                return;
            }

            // Ordinary string equality is used, so two null passwords count as matching.
            if (Password != Password2)
            {
                await _alertController.ShowMessage("The two passwords are not the same.");
                return;
            }

            // Contact details are written to settings before the request, so they stay stored even
            // when registration fails. The contact name joins the two names with a space, e.g.
            // "Ann" and "Lee" give "Ann Lee".
            _settings.ContactName = FirstName + " " + LastName;
            _settings.Postcode = Postcode;
            _settings.MobilePhone = MobilePhone;

            Loading = true;
            // The picker selection is passed to the provider as the IsDriver boolean.
            AuthResponse(await _authenticationProvider.TryRegister(Email, Password, FirstName, LastName, Postcode, MobilePhone, IsDriver));
        });

        /// <summary>
        /// Keeps field visibility and page title in step: the title is "Register" while
        /// registration fields show and "Sign In" otherwise.
        /// </summary>
        public void RegistrationFields(bool show)
        {
            ShowRegistrationFields = show;
            PageTitle =  show ? "Register" : "Sign In";
        }

        public ICommand DoNotRegisterCommand => new Command(() =>
        {
            ShowRegistrationFields = false;
            PageTitle = "Log In";
        });
        public ICommand ForgottenPasswordCommand => new Command(async () =>
        {
            // An email is needed because the reset request is made for the address already typed
            // into the form.
            if (string.IsNullOrEmpty(Email))
            {
                await _alertController.ShowMessage("Please enter your email address above.");
                return;
            }
            Loading = true;
            // Loading covers only the request; whatever message the provider returns is then shown
            // to the user.
            var result = await _authenticationProvider.ForgottenPassword(Email);
            Loading = false;
            await _alertController.ShowMessage(result.Message);
        });


        /// <summary>
        /// Replaces any earlier action; the new one runs after a successful login or registration,
        /// once PopAsync has been called.
        /// </summary>
        public void SetSuccessAction(Action action)
        {
            _successAction = action;
        }

        private void InitPage()
        {
            ShowRegistrationFields = false;
            IsDriverPicker = 0;
            PageTitle = "Log In";
        }

        /// <summary>
        /// Loading is cleared first so the busy indicator stops on both outcomes. On success the
        /// token goes into both Token and PreviousToken, and the email stored is the one from the
        /// form.
        /// </summary>
        private void AuthResponse(AuthResult authenticationResult)
        {
            Loading = false;
            if (authenticationResult.Valid)
            {
                _settings.PreviousToken = authenticationResult.Token;
                _settings.Token = authenticationResult.Token;
                _settings.Email = Email; 
                _serviceController.Register();
                _navigationController.PopAsync();
                _successAction.Invoke();
            }
            else
            {
                // The error text is shown exactly as the result supplies it.
                _alertController.ShowMessage(authenticationResult.Error);
            }
        }
    }
}

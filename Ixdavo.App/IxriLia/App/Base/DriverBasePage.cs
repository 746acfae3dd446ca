/*
 * Base for driver pages: when no token is stored, it replaces the stack with a login page whose
 * success action pushes the Drivers page.
 */
using IxriLia.App.Controllers;
using IxriLia.App.Model.Helpers;
using Xamarin.Forms;

namespace IxriLia.App.Base
{
    public abstract class DriverBasePage : MasterDetailPage
    {       
        /// <summary>
        /// Subclasses must set both fields before the page appears, because OnAppearing reads them
        /// without null checks.
        /// </summary>
        protected IAppSettings _settings;
        protected INavigationController _navigationController;

        protected override void OnAppearing()
        {
            if (string.IsNullOrEmpty(_settings.Token))
            {
                // The login page becomes the new root, and neither navigation call is awaited.
                _navigationController.GoToPageAtRoot(_navigationController.GetLoginPage(() =>
                {
                    _navigationController.PushNavigationPage(PageName.Drivers, true);
                }));
            }

            base.OnAppearing();
        }
    }
}

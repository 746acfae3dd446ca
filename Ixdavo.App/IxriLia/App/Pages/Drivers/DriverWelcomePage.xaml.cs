/*
 * Shows a driver help page in a web view, sending the account and battery-optimisation state in
 * the query string and letting the page open battery settings. While the page is visible,
 * location-help messages from the driver menu run a script in the web view.
 */
using System.Net;
using Ixdavo.App.Interfaces;
using IxriLia.App.Helpers;
using IxriLia.App.Model.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages.Drivers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DriverWelcomePage : ContentPage
	{
		private readonly IBatterySettings _batterySettings;

		public DriverWelcomePage(IAppSettings appSettings, IBatterySettings batterySettings)
		{
			InitializeComponent();
			// The loaded page calls this name to open settings; the callback argument is ignored.
			WebViewAppHelp.RegisterCallback("OpenBatteryOptimisationSettings", callback => { batterySettings.StartSetting(); });
			// Each string is URL-encoded so spaces or ampersands cannot break the query; the
			// boolean is written as True or False.
			WebViewAppHelp.Source = $"https://help.courier.example/Help/DriverAppHelp.aspx?email={WebUtility.UrlEncode(appSettings.Email)}&nonavbar=true&deviceinfo={WebUtility.UrlEncode(appSettings.DeviceInfo)}&token={WebUtility.UrlEncode(appSettings.PreviousToken)}&IsIgnoringBatteryOptimisations={batterySettings.IsIgnoringBatteryOptimizations()}";

			MenuIcon.GestureRecognizers.Add(GetTapGestureRecogniser((sender, e) =>
			{
				MessagingHelper.Send<object>(this, MessagingHelper.Message.ToggleDriverSidebar, "");
			}));
		}

		/// <summary>
		/// Returns a fresh recogniser so each caller can add it straight to a view.
		/// </summary>
		private TapGestureRecognizer GetTapGestureRecogniser(System.EventHandler eventHandler)
		{
			var gestureRecogniser = new TapGestureRecognizer();
			gestureRecogniser.Tapped += eventHandler;

			return gestureRecogniser;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This pairs with the unsubscribe in OnDisappearing, so the script is injected only
			// while this page is shown.
			MessagingHelper.Subscribe<DriverMenuViewModel>(this, MessagingHelper.Message.DriverLocationHelp, (model, s) =>
			{
				WebViewAppHelp.InjectJavaScript("DriverLocationHelp();");
			});
		}

		protected override void OnDisappearing()
		{
			MessagingHelper.Unsubscribe<DriverMenuViewModel>(this, MessagingHelper.Message.DriverLocationHelp);
			base.OnDisappearing();
		}
	}
}

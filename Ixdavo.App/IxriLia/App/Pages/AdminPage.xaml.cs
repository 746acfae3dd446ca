/*
 * Renders the settings log as HTML in a web view, then each button click swaps the view to the
 * next of four fixed URLs and shows that URL on the button.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using IxriLia.App.ViewModels;
using IxriLia.App.Model.Helpers;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdminPage : ContentPage
	{
        /// <summary>
        /// Starts at 1, so the first click moves to index 2, the third URL.
        /// </summary>
        private int _urlIndex = 1;

		public AdminPage (AdminViewModel adminPageViewModel, IAlertController alertController, IAppSettings settings)
		{
			InitializeComponent ();
			BindingContext = adminPageViewModel;

            this.WebView.Source = new HtmlWebViewSource
            {
                Html = $@"<html><body>{settings.Log.Replace("\n", "<br/>")}</body></html>"
            };
		}

		void Button_OnClicked(object sender, EventArgs e)
		{
			// Wraps modulo 4: after index 3 the next click returns to 0, and every possible value
			// has a case.
			_urlIndex = (_urlIndex + 1) % 4;
			switch (_urlIndex)
			{
				case 0:
                    this.WebView.Source = new UrlWebViewSource { Url = "https://www.google.co.uk/maps" };
                    break;
                case 1:
                    this.WebView.Source = new UrlWebViewSource { Url = "https://www.google.co.uk/" };
                    break;
                case 2:
                    this.WebView.Source = new UrlWebViewSource { Url = "https://tracking.example/User/Tracking?token=YOUR_TRACKING_TOKEN&app=true&mapheight=300" };
                    break;
                case 3:
                    this.WebView.Source = new UrlWebViewSource { Url = "https://what3words.com/daring.lion.race" };
                    break;
            }
			// The as cast gives null for a non-URL source, leaving the text null.
			this.UrlButton.Text = (this.WebView.Source as UrlWebViewSource)?.Url;
		}
	}
}

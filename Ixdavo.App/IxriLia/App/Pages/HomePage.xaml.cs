/*
 * Builds the home page from its XAML layout and binds it to a view model.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using IxriLia.App.Data.Models;
using IxriLia.App.ViewModels;

namespace IxriLia.App.Pages
{
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            InitializeComponent();
            // Each HomePage instance gets its own new view model.
            BindingContext = new HomePageViewModel();
        }

    }
}

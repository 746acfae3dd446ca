/*
 * Shows a driver menu bound to the supplied view model, runs its refresh command whenever the page
 * appears, and clears list selection after each tap.
 */
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages
{
    public partial class DriverMenuPage : ContentPage
    {
        public DriverMenuPage(DriverMenuViewModel driverMenuViewModel)
        {
            InitializeComponent();

            // OnAppearing casts BindingContext back to DriverMenuViewModel, so it depends on this
            // assignment.
            BindingContext = driverMenuViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ((DriverMenuViewModel)BindingContext).RefreshCommand.Execute(null);
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Nulling SelectedItem below drops the tapped row's highlight.
            if (e == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}

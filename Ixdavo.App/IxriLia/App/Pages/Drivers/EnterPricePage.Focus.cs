/*
 * Three handlers each move keyboard focus to one entry control on the page (substitution name,
 * quantity or price); each takes an edit-price view model and a string, and uses neither.
 */
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages.Drivers
{
    public partial class EnterPricePage : ContentPage
    {
        private void FocusSubstitutionName(EditPriceBoxViewModel sender, string arg)
        {
            SubstitutionName.Focus ();
        }

        private async void FocusQuantity(EditPriceBoxViewModel sender, string arg)
        {
            Quantity.Focus ();
        }

        private async void FocusPrice(EditPriceBoxViewModel sender, string arg)
        {
            EditPriceEntry.Focus ();
        }
    }
}

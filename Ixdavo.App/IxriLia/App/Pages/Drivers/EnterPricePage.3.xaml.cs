using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages.Drivers
{
    public partial class EnterPricePage : ContentPage
    {
        /// <summary>
        /// Every handler ignores both parameters and only moves the cursor to another input box.
        /// </summary>
        private void Done(EditPriceBoxViewModel shopDetailsMenuItem, string arg)
        {
            SubstitutionName.Focus ();
        }

        private async void Done2(EditPriceBoxViewModel shopDetailsMenuItem, string arg)
        {
            Quantity.Focus ();
        }

        private async void Done3(EditPriceBoxViewModel shopDetailsMenuItem, string arg)
        {
            EditPriceEntry.Focus ();
        }
    }
}

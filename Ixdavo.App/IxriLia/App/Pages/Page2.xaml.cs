/*
 * Page2 only builds its XAML layout; it takes no constructor arguments and sets no binding
 * context.
 */
using IxriLia.App.Controllers;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page2 : ContentPage
    {
        public Page2()
        {
			InitializeComponent();
        }

    }
}

/*
 * Content page whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;

namespace Ixdavo.App
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}

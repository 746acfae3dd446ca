/*
 * A Grid subclass whose content comes from compiled XAML markup.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace IxriLia.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductView : Grid
	{
		public ProductView()
		{
			// Without this call, the XAML-declared children never load and the grid stays empty.
			InitializeComponent();
		}
	}
}

/*
 * A page for editing a price that binds to a view model and, when assigned one, passes its entry
 * control to it.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxriLia.App.Controls;
using IxriLia.App.ViewModels;

namespace IxriLia.App.Pages.Drivers
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditPriceBox : ContentPage
	{
		EditPriceBoxViewModel _viewModel;

		public EditPriceBox(EditPriceBoxViewModel editPriceBoxViewModel)
		{
			BindingContext = editPriceBoxViewModel;

			InitializeComponent();

			// EditPriceEntry exists only after InitializeComponent, so this focus request must
			// follow it.
			EditPriceEntry.Focus();
		}

		public EditPriceBoxViewModel ViewModel
		{
			get
			{
				return _viewModel;
			}
			set
			{
				_viewModel = value;
				// The view model receives the control itself, not just bound values.
				_viewModel.EditPriceEntry = EditPriceEntry;
				BindingContext = _viewModel;
			}
		}
	}
}

/*
 * Page that slides in from the right, uses the shop search view model as its binding context and
 * starts a search as soon as it is built.
 */
using FormsControls.Base;
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages
{
	public partial class ShopSearchPage: ContentPage, IAnimationPage
	{
		private readonly ShopSearchViewModel _shopSearchViewModel;

		public ShopSearchPage(
			ShopSearchViewModel shopSearchViewModel)
		{
			// PageAnimation is get-only, so it can be set only here in the constructor.
			PageAnimation = new SlidePageAnimation
			{
				Duration = AnimationDuration.CurveIn,
				Subtype = AnimationSubtype.FromRight
			};
			
			_shopSearchViewModel = shopSearchViewModel;
			BindingContext = _shopSearchViewModel;
			// The search starts before InitializeComponent creates the XAML views.
			_shopSearchViewModel.Search();

			InitializeComponent();
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e == null)
				return;
			
			((ListView) sender).SelectedItem = null; // de-select the row.
		}

		#region IAnimationPage

		public IPageAnimation PageAnimation { get; }

		/// <summary>
		/// IAnimationPage requires these callbacks, and both do nothing here.
		/// </summary>
		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}

		#endregion
	}
}

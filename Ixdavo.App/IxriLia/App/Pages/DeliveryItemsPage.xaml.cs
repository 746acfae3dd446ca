/*
 * Shows one order's delivery items for a shop through a view model that loads them when the page
 * is built and is notified when the page disappears.
 */
using FormsControls.Base;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryItemsPage
	{
		public DeliveryItemsPage(DeliveryItemsViewModel deliveryItemsViewModel, long orderId, int shopId)
		{
			_deliveryItemsViewModel = deliveryItemsViewModel;
			// Set before InitializeComponent so XAML bindings resolve against the view model as
			// they are created.
			BindingContext = deliveryItemsViewModel;
			InitializeComponent();
			deliveryItemsViewModel.Load(orderId,shopId);
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection lets the same row be tapped again.
			if (e == null) return;
			((ListView)sender).SelectedItem = null;
		}

		protected override void OnDisappearing()
		{
			// Ends this page's subscription to MoreDeliveryItemsLoaded from EditPriceBoxViewModel
			// senders when it leaves the screen.
			MessagingHelper.Unsubscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.MoreDeliveryItemsLoaded);
			_deliveryItemsViewModel.OnDisappearing();
			base.OnDisappearing();
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}

		public IPageAnimation PageAnimation { get; } = new SlidePageAnimation
		{
			Duration = AnimationDuration.Short,
			Subtype = AnimationSubtype.FromBottom
		};

		private readonly DeliveryItemsViewModel _deliveryItemsViewModel;
	}
}

/*
 * Shows a receipt photo page bound to the given view model, sliding in from the left. During
 * construction, if no image path is set, it clears any photo and immediately starts camera
 * capture; otherwise it reloads the photo from the stored path.
 */
using FormsControls.Base;
using IxriLia.App.Library;
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages.Drivers
{
	public partial class ReceiptPhotoPage : ContentPage
    {
        readonly IAlertController _alertController;

		public ReceiptPhotoPage (IReceiptPhotoViewModel receiptPhotoViewModel, IAlertController alertController)
		{
			PageAnimation = new SlidePageAnimation()
			{
				Duration = AnimationDuration.Normal,
				Subtype = AnimationSubtype.FromLeft
			};

            _alertController = alertController;

			InitializeComponent ();

			BindingContext = receiptPhotoViewModel;

			// A null path and an empty path both count as having no photo yet.
			if (string.IsNullOrEmpty(receiptPhotoViewModel.ImagePath))
			{
				receiptPhotoViewModel.ClearPhoto();
				receiptPhotoViewModel.FromCamera.Execute(null);
			}
			else
			{
				receiptPhotoViewModel.SetPhotoFromImagePath();
			}
		}

		public IPageAnimation PageAnimation { get; }

		public void OnAnimationStarted(bool isPopAnimation)
		{

		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
			
		}
	}
}

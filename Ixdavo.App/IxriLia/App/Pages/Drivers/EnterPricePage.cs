/*
 * Hosts the price-entry view model. The constructor sets the view model as the binding context and
 * then builds the controls. While the page is visible, it listens for three messages that move the
 * cursor to the substitution, quantity or price box. OnAppearing adds the subscriptions and
 * OnDisappearing removes them, so each appearance adds them only once.
 */
using FormsControls.Base;
using IxriLia.App.Helpers;
using IxriLia.App.ViewModels;
using Xamarin.Forms;

namespace IxriLia.App.Pages.Drivers
{
    public partial class EnterPricePage : ContentPage
    {
        private EditPriceBoxViewModel _viewModel;

        public EnterPricePage(EditPriceBoxViewModel editPriceBoxViewModel)
        {
            PageAnimation = new SlidePageAnimation
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };

            BindingContext = editPriceBoxViewModel;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingHelper.Subscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusSubstitutionName, (sender, arg) =>
            {
                SubstitutionName.Focus();
            });

            MessagingHelper.Subscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusQuantity, async (sender, arg) =>
            {
                Quantity.Focus();

            });

            MessagingHelper.Subscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusPrice, async (sender, arg) =>
            {
                EditPriceEntry.Focus();
            });
        }

        protected override void OnDisappearing()
        {
            MessagingHelper.Unsubscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusSubstitutionName);

            MessagingHelper.Unsubscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusQuantity);

            MessagingHelper.Unsubscribe<EditPriceBoxViewModel>(this, MessagingHelper.Message.FocusPrice);

            base.OnDisappearing();
        }

        /// <summary>
        /// The setter needs a non-null value and a page whose controls are already built, because
        /// it hands the price entry to the view model before rebinding the page.
        /// </summary>
        public EditPriceBoxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                _viewModel.EditPriceEntry = EditPriceEntry;
                BindingContext = _viewModel;
            }
        }

        /// <summary>
        /// Both animation callbacks are empty, so the start and end of the slide animation do
        /// nothing on this page.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public IPageAnimation PageAnimation { get; }
    }
}

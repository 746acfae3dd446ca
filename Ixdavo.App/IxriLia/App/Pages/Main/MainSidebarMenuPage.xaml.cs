/*
 * Sidebar menu page that slides up from the bottom, takes a WelcomeViewModel as its binding
 * context and clears list selection after each tap.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSidebarMenuPage : ContentPage
    {
        public MainSidebarMenuPage(ViewModels.WelcomeViewModel welcomeViewModel)
        {
            PageAnimation = new FormsControls.Base.SlidePageAnimation
            {
                Duration = FormsControls.Base.AnimationDuration.Short,
                Subtype = FormsControls.Base.AnimationSubtype.FromBottom
            };

            // Set before InitializeComponent, so the XAML-declared controls pick up the view model
            // as their context as soon as they are built.
            BindingContext = welcomeViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Clearing SelectedItem leaves no row highlighted and lets the same item be tapped again.
        /// </summary>
        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {

        }

        public void OnAnimationFinished(bool isPopAnimation)
        {

        }

        /// <summary>
        /// Get-only, so the animation built in the constructor stays fixed for the page's lifetime.
        /// </summary>
        public FormsControls.Base.IPageAnimation PageAnimation
        {
            get;
        }
    }
}

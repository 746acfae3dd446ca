using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Pages.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSidebarMenuPage : ContentPage
    {
        public MainSidebarMenuPage(ViewModels.WelcomeViewModel page1ViewModel)
        {
            PageAnimation = new FormsControls.Base.SlidePageAnimation
            {
                Duration = FormsControls.Base.AnimationDuration.Short,
                Subtype = FormsControls.Base.AnimationSubtype.FromBottom
            };

            BindingContext = page1ViewModel;
            InitializeComponent();
        }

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

        public FormsControls.Base.IPageAnimation PageAnimation
        {
            get;
        }
    }
}

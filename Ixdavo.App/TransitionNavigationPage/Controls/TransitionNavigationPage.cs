using TransitionNavigationPage.Enums;
using Xamarin.Forms;

namespace TransitionNavigationPage.Controls
{
    /// <summary>
    /// A navigation page whose renderer animates pushes and pops with its TransitionType.
    /// </summary>
    public class TransitionNavigationPage : NavigationPage
    {
        public static readonly BindableProperty TransitionTypeProperty =
            BindableProperty.Create(nameof(TransitionType), typeof(TransitionType), typeof(TransitionNavigationPage), TransitionType.Default);

        public TransitionNavigationPage(Page root) : base(root)
        {
        }

        public TransitionType TransitionType
        {
            get { return (TransitionType)GetValue(TransitionTypeProperty); }
            set { SetValue(TransitionTypeProperty, value); }
        }
    }
}

/*
 * Wraps a root page in a navigation stack whose navigation bar is hidden when constructed.
 */
using Xamarin.Forms;

namespace IxriLia.App.Pages
{
    class NavigationPageNoTitleBar : NavigationPage
    {
        public NavigationPageNoTitleBar(Page root) : base(root)
        {
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Holds the title, icon source and command of one menu entry.
 */
namespace IxriLia.App.ViewModels
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
    }
}

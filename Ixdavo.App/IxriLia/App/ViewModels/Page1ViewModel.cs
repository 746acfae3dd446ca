/*
 * Declares an empty view model with only a parameterless constructor.
 */
namespace IxriLia.App.ViewModels
{
    public class Page1ViewModel
    {
        public Page1ViewModel()
        {
        }
    }
}

/*
 * An element exposes error text with a change event, and errors are shown either underlined or not
 * at all.
 */
using Xamarin.Forms;

namespace Xfx
{
    public interface IXfxValidatableElement
    {
        string ErrorText { get; set; }
        event System.EventHandler<TextChangedEventArgs> ErrorTextChanged;
    }

    public enum ErrorDisplay
    {
        Underline,
        None
    }
}

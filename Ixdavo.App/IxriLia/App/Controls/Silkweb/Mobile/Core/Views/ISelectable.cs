/*
 * Marks a view whose selected state can be read and set.
 */
namespace IxriLia.App.Controls.Silkweb.Mobile.Core.Views
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}

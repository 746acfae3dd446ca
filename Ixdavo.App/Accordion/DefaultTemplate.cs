using Xamarin.Forms;

namespace Accordion
{
    /// <summary>
    /// The accordion's row when no SubTemplate is given: the item's Text in a label.
    /// </summary>
    public class DefaultTemplate : ContentView
    {
        public DefaultTemplate()
        {
            var label = new Label { VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(20, 0, 0, 0) };
            label.SetBinding(Label.TextProperty, "Text");
            Content = label;
        }
    }
}

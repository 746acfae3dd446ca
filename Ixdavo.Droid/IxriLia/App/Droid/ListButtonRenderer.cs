using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IxriLia.App.Droid
{
    public class ListButtonRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // Not focusable, so the button does not take focus from its list row.
            Control.Focusable = false;
        }
    }
}

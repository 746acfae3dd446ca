using Android.Webkit;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IxriLia.App.Droid
{
    /// <summary>
    /// Holds no members and derives from no renderer type.
    /// </summary>
    internal class CustomHybridWebViewRenderer
    {
    }
}

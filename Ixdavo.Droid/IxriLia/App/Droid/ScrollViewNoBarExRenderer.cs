using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IxriLia.App.Controls.ScrollViewNoBar), typeof(IxriLia.App.Droid.ScrollViewNoBarExRenderer))]

namespace IxriLia.App.Droid
{
    public class ScrollViewNoBarExRenderer : ScrollViewRenderer
    {
        /// <summary>
        /// Hooks the new element's property changes so the native child's scroll bars are turned
        /// off again after each change.
        /// </summary>
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // Returns here when the renderer is detached (no new element).
            if (Element == null)
            {
                return;
            }

            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        protected void OnElementPropertyChanged(object sender,
        PropertyChangedEventArgs e)
        {
            try
            {
                // Bars are disabled on the first native child, not on the scroll view itself. Any
                // exception here is only logged.
                if (ChildCount > 0)
                {
                    this.GetChildAt(0).HorizontalScrollBarEnabled = false;
                    this.GetChildAt(0).VerticalScrollBarEnabled = false;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }
    }
}

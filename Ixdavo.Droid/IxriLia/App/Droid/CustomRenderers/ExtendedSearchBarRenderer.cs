using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IxriLia.App.Controls.CustomSearchBar), typeof(IxriLia.App.Droid.CustomRenderers.ExtendedSearchBarRenderer))]

namespace IxriLia.App.Droid.CustomRenderers
{
    public class ExtendedSearchBarRenderer : SearchBarRenderer
    {
        /// <summary>
        /// Tints the search field's magnifier icon dark grey once the native control exists. The
        /// icon is found by its framework id name, not by a generated resource id.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null && Element != null)
            {
                SearchView searchView = Control;
                int search_mag_icon = searchView.Resources.GetIdentifier("android:id/search_mag_icon", null, null);

                // GetIdentifier returns 0 when the id name is unknown, so the tint is then
                // skipped.
                if (search_mag_icon > 0)
                {
                    Android.Views.View searchIcon = searchView.FindViewById(search_mag_icon);
                    (searchIcon as ImageView).SetColorFilter(Color.FromHex("222").ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcIn);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}

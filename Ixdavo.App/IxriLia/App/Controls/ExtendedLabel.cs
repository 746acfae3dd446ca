using Xamarin.Forms;

namespace IxriLia.App.Controls
{
    /// <summary>
    /// A label whose font is named by its file, as the XAML gives it (FontName="OpenSans-Light.ttf").
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedLabel), null,
                propertyChanged: (b, o, n) => ((ExtendedLabel)b).FontFamily = (string)n);

        public string FontName
        {
            get { return (string)GetValue(FontNameProperty); }
            set { SetValue(FontNameProperty, value); }
        }
    }

    /// <summary>
    /// An entry whose keyboard shows a Done key.
    /// </summary>
    public class DoneEntry : Entry
    {
    }

    /// <summary>
    /// The product search bar, drawn by ExtendedSearchBarRenderer on Android.
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
        public static readonly BindableProperty SearchStyleProperty =
            BindableProperty.Create(nameof(SearchStyle), typeof(string), typeof(CustomSearchBar), null);

        public static readonly BindableProperty BarStyleProperty =
            BindableProperty.Create(nameof(BarStyle), typeof(string), typeof(CustomSearchBar), null);

        public string SearchStyle
        {
            get { return (string)GetValue(SearchStyleProperty); }
            set { SetValue(SearchStyleProperty, value); }
        }

        public static readonly BindableProperty BarTintProperty =
            BindableProperty.Create(nameof(BarTint), typeof(Color), typeof(CustomSearchBar), Color.Default);

        public string BarStyle
        {
            get { return (string)GetValue(BarStyleProperty); }
            set { SetValue(BarStyleProperty, value); }
        }

        public Color BarTint
        {
            get { return (Color)GetValue(BarTintProperty); }
            set { SetValue(BarTintProperty, value); }
        }
    }

    /// <summary>
    /// A scroll view without scroll bars, drawn by ScrollViewNoBarExRenderer on Android.
    /// </summary>
    public class ScrollViewNoBar : ScrollView
    {
    }
}

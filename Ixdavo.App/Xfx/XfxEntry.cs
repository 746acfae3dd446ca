using Xamarin.Forms;

namespace Xfx
{
    /// <summary>
    /// An entry with a floating hint and an error text shown under it.
    /// </summary>
    public class XfxEntry : Entry, IXfxValidatableElement
    {
        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(XfxEntry), null,
                propertyChanged: (b, o, n) => ((XfxEntry)b).ErrorTextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));

        public static readonly BindableProperty FloatingHintEnabledProperty =
            BindableProperty.Create(nameof(FloatingHintEnabled), typeof(bool), typeof(XfxEntry), true);

        public static readonly BindableProperty ErrorDisplayProperty =
            BindableProperty.Create(nameof(ErrorDisplay), typeof(ErrorDisplay), typeof(XfxEntry), ErrorDisplay.Underline);

        public event System.EventHandler<TextChangedEventArgs> ErrorTextChanged;

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public bool FloatingHintEnabled
        {
            get { return (bool)GetValue(FloatingHintEnabledProperty); }
            set { SetValue(FloatingHintEnabledProperty, value); }
        }

        public ErrorDisplay ErrorDisplay
        {
            get { return (ErrorDisplay)GetValue(ErrorDisplayProperty); }
            set { SetValue(ErrorDisplayProperty, value); }
        }
    }
}

using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxriLia.App.Library {
	// You exclude the 'Extension' suffix when using in Xaml markup
	[ContentProperty ("Source")]
	public class ImageResourceExtension : IMarkupExtension{
		/// <summary>
		/// Name of an embedded resource. ContentProperty lets markup give it without the property
		/// name.
		/// </summary>
		public string Source { get; set; }

		public object ProvideValue (IServiceProvider serviceProvider){
            // With no Source, no image is shown.
            if (Source == null)
				return null;

			return ImageSource.FromResource (Source);
		}
	}
}

// Stand-in for Octane.Xamarin.Forms.VideoPlayer: the VideoPlayer view and VideoSource, as a plain
// Forms view holding the options the tracking page sets. No video is played.
using System;
using Xamarin.Forms;

namespace Octane.Xamarin.Forms.VideoPlayer
{
    public enum FillMode
    {
        Resize,
        ResizeAspect,
        ResizeAspectFill
    }

    /// <summary>Where a clip comes from: a file, an address or a resource embedded in an assembly.</summary>
    public class VideoSource
    {
        public string Kind { get; private set; }
        public string Location { get; private set; }

        public static VideoSource FromResource(string resourceName) =>
            new VideoSource { Kind = "resource", Location = resourceName };

        public override string ToString() => Kind + ":" + Location;
    }

    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);
        public static readonly BindableProperty DisplayControlsProperty =
            BindableProperty.Create(nameof(DisplayControls), typeof(bool), typeof(VideoPlayer), true);
        public static readonly BindableProperty RepeatProperty =
            BindableProperty.Create(nameof(Repeat), typeof(bool), typeof(VideoPlayer), false);
        public static readonly BindableProperty FillModeProperty =
            BindableProperty.Create(nameof(FillMode), typeof(FillMode), typeof(VideoPlayer), FillMode.ResizeAspect);

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool DisplayControls
        {
            get => (bool)GetValue(DisplayControlsProperty);
            set => SetValue(DisplayControlsProperty, value);
        }

        public bool Repeat
        {
            get => (bool)GetValue(RepeatProperty);
            set => SetValue(RepeatProperty, value);
        }

        public FillMode FillMode
        {
            get => (FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }
    }
}

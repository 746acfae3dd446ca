// Stand-in for FormsControls.Base (page transition animations): the animation descriptions the pages
// create and the IAnimationPage interface. Nothing is animated; the values are only kept.
namespace FormsControls.Base
{
    /// <summary>How long an animation runs, in milliseconds.</summary>
    public enum AnimationDuration
    {
        Short = 200,
        Medium = 300,
        Normal = 400,
        Long = 500,
        CurveIn = 600,
        Slower = 800
    }

    public enum AnimationType
    {
        Push,
        CrossOver,
        Both
    }

    public enum AnimationSubtype
    {
        Default,
        FromLeft,
        FromRight,
        FromTop,
        FromBottom
    }

    public interface IPageAnimation
    {
        AnimationDuration Duration { get; set; }
        AnimationType Type { get; set; }
        AnimationSubtype Subtype { get; set; }
    }

    public interface IAnimationPage
    {
        IPageAnimation PageAnimation { get; }
        void OnAnimationStarted(bool isPopAnimation);
        void OnAnimationFinished(bool isPopAnimation);
    }

    public class SlidePageAnimation : IPageAnimation
    {
        public AnimationDuration Duration { get; set; } = AnimationDuration.Medium;
        public AnimationType Type { get; set; } = AnimationType.Push;
        public AnimationSubtype Subtype { get; set; } = AnimationSubtype.FromRight;
    }

    public class FadePageAnimation : IPageAnimation
    {
        public AnimationDuration Duration { get; set; } = AnimationDuration.Medium;
        public AnimationType Type { get; set; } = AnimationType.Push;
        public AnimationSubtype Subtype { get; set; } = AnimationSubtype.Default;
    }
}

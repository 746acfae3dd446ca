// Stand-in for Android.Views (View, ViewGroup, Window, surfaces, layout inflation) and
// Android.Widget (the widgets the Droid code and its layouts name). Views hold their properties and
// children; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Ixdavo.Stubs;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        /// <summary>
        /// A new view has Id 0 here, whereas on Android it starts as View.NO_ID (-1), so
        /// FindViewById(0) can match a view whose id was never set.
        /// </summary>
        public int Id { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool Focusable { get; set; } = true;

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public Android.Graphics.Color? BackgroundColor { get; private set; }

        public Resources Resources => Context?.Resources ?? AndroidHost.Resources;

        public ViewGroup Parent { get; internal set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// Android throws an IllegalStateException when the child already has a parent; this stub
        /// re-parents it and leaves it in the old group's list as well.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        /// <summary>
        /// Android also detaches each removed child, but here the removed children keep their
        /// Parent.
        /// </summary>
        public void RemoveAllViews() => _children.Clear();

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>The activity's window: its content view and background.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Activity activity) { Activity = activity; }

        public Activity Activity { get; }

        public View ContentView { get; private set; }

        public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }

        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => BackgroundDrawable = drawable;

        internal void SetContentView(View view)
        {
            ContentView = view;
            // A surface is created once its view is laid out: after the current work on the main thread.
            foreach (var surface in Walk(view).OfType<SurfaceView>())
                MainThread.Current.Post(surface.CreateSurface);
        }

        internal View FindViewById(int id) => ContentView?.Find(id);

        private static IEnumerable<View> Walk(View view)
        {
            yield return view;
            if (view is ViewGroup group)
                for (var i = 0; i < group.ChildCount; i++)
                    foreach (var child in Walk(group.GetChildAt(i)))
                        yield return child;
        }
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        bool SurfaceCreated { get; }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>A view with a drawing surface; callbacks hear SurfaceCreated once the view is shown.</summary>
    public class SurfaceView : View
    {
        private readonly Holder_ _holder;

        public SurfaceView(Context context) : base(context) { _holder = new Holder_(); }

        public ISurfaceHolder Holder => _holder;

        /// <summary>
        /// Only SurfaceCreated is ever raised here; Android follows it with at least one
        /// SurfaceChanged and raises SurfaceDestroyed when the surface goes, and neither happens in
        /// this stub.
        /// </summary>
        internal void CreateSurface()
        {
            _holder.Created = true;
            foreach (var callback in _holder.Callbacks.ToArray())
                callback.SurfaceCreated(_holder);
        }

        private class Holder_ : ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
            public bool Created;

            public bool SurfaceCreated => Created;

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                Callbacks.Add(callback);
                if (Created) MainThread.Current.Post(() => callback.SurfaceCreated(this));
            }
        }
    }

    /// <summary>Builds views from the app's layout files (Resources/layout/NAME.xml or .axml beside
    /// the app), naming element types by their widget class and ids by @+id/NAME from the app's
    /// Resource.Id.</summary>
    public static class LayoutInflater
    {
        public static View Inflate(Context context, int layoutResId)
        {
            var name = AndroidHost.ResourceName("Layout", layoutResId)
                ?? throw new Resources.NotFoundException("Layout resource 0x" + layoutResId.ToString("x8"));
            var folder = Path.Combine(AndroidHost.AppDirectory, "Resources", "layout");
            var path = new[] { ".axml", ".xml" }.Select(ext => Path.Combine(folder, name + ext)).FirstOrDefault(File.Exists)
                ?? throw new Resources.NotFoundException("Layout file " + name);
            return Build(context, XDocument.Load(path).Root);
        }

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private static View Build(Context context, XElement element)
        {
            var shortName = element.Name.LocalName.Split('.').Last();
            var type = typeof(LayoutInflater).Assembly.GetTypes().FirstOrDefault(t =>
                (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views") && t.Name == shortName && typeof(View).IsAssignableFrom(t));
            var hasChildren = element.Elements().Any();
            // An element whose class is not found becomes a FrameLayout if it has child elements
            // and a plain View otherwise, where Android's inflater throws an InflateException.
            if (type == null) type = hasChildren ? typeof(Android.Widget.FrameLayout) : typeof(View);
            var view = (View)Activator.CreateInstance(type, context);

            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                var idName = id.Substring(id.IndexOf('/') + 1);
                view.Id = AndroidHost.ResourceId("Id", idName) ?? 0;
            }
            view.LayoutParameters = new ViewGroup.LayoutParams(
                Dimension((string)element.Attribute(AndroidNs + "layout_width"), context),
                Dimension((string)element.Attribute(AndroidNs + "layout_height"), context));

            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Build(context, child));
            return view;
        }

        private static int Dimension(string value, Context context)
        {
            switch (value)
            {
                // A missing layout_width or layout_height gives WrapContent here, while Android's
                // inflater throws for a missing one.
                case null:
                case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
            }
            var density = (context?.Resources ?? AndroidHost.Resources).DisplayMetrics.Density;
            // The product is truncated, so 15dp at density 1.5 gives 22 px here, where Android
            // rounds it to 23.
            if (value.EndsWith("dp") && float.TryParse(value.Substring(0, value.Length - 2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dp))
                return (int)(dp * density);
            if (value.EndsWith("px") && int.TryParse(value.Substring(0, value.Length - 2), out var px))
                return px;
            // Other units such as sp, pt or a @dimen reference all fall back to WrapContent here
            // instead of being converted or resolved as on Android.
            return ViewGroup.LayoutParams.WrapContent;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Android.Graphics.Color? ColorFilter { get; private set; }

        public Android.Graphics.PorterDuff.Mode? ColorFilterMode { get; private set; }

        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }

    /// <summary>A search field: holds the magnifier icon under the framework id search_mag_icon.</summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            AddView(new ImageView(context) { Id = Android.Content.Res.Resources.FrameworkIds["android:id/search_mag_icon"] });
        }

        public string Query { get; set; }
    }

    /// <summary>Shows a video on its surface (see Android.Media.MediaPlayer).</summary>
    public class VideoView : SurfaceView
    {
        public VideoView(Context context) : base(context) { }
    }
}

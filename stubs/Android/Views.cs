// Stand-in for Android's views and widgets: built from the app's layout files, touched by the device's
// commands, and described on the device's screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum SurfaceType { Normal = 0, GpuOverlay = 2 }

    public class View : Java.Lang.Object
    {
        internal readonly List<View> children = new List<View>();

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        /// <summary>
        /// The screen width for every view, at any time, where Android gives the laid-out width,
        /// which is zero before layout.
        /// </summary>
        public int Width => Device.ScreenWidth;

        public event EventHandler Click;

        public bool RequestFocus() => true;
        public void ClearFocus() { }

        public View FindViewById(int id) => Flatten().FirstOrDefault(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal IEnumerable<View> ChildViews => children;
        internal IEnumerable<View> Flatten() => new[] { this }.Concat(children.SelectMany(c => c.Flatten()));

        /// <summary>A touch: a disabled view takes none.</summary>
        internal virtual void Touch()
        {
            if (Enabled) Click?.Invoke(this, EventArgs.Empty);
        }

        internal virtual string Details() => "";

        internal string Describe() =>
            GetType().Name + " " + Device.NameOf(Id).name + Details() +
            (Visibility == ViewStates.Gone ? " (gone)" : "") + (Enabled ? "" : " (disabled)");
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>Builds views from src/Resources/layout/NAME.xml, copied beside the build output.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root)
        {
            if (resource == Android.Resource.Layout.SimpleSpinnerItem || resource == Android.Resource.Layout.SimpleSpinnerDropDownItem)
                return new Android.Widget.TextView(context);
            // The root is ignored: the new views are never attached to it, and the top one is
            // returned, where Android attaches them and returns the root.
            var name = Device.NameOf(resource).name ?? throw new ArgumentException("no layout " + resource);
            return Build(XDocument.Load(System.IO.Path.Combine(Device.BaseDir, "Resources", "layout", name + ".xml")).Root);
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        View Build(XElement e)
        {
            // A tag that names no view type becomes a plain ViewGroup here, where Android fails to
            // inflate.
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == e.Name.LocalName && typeof(View).IsAssignableFrom(t)) ?? typeof(ViewGroup);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)e.Attribute(android + "id");
            if (id != null) view.Id = Device.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            // Only "gone" is read; "invisible" leaves the view visible.
            if ((string)e.Attribute(android + "visibility") == "gone") view.Visibility = ViewStates.Gone;
            if (view is Android.Widget.TextView text)
            {
                text.Text = Device.Resolve((string)e.Attribute(android + "text")) ?? "";
                text.Hint = Device.Resolve((string)e.Attribute(android + "hint"));
            }
            foreach (var child in e.Elements()) view.children.Add(Build(child));
            return view;
        }
    }

    public class Surface : Java.Lang.Object { }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        Surface Surface { get; }
        void AddCallback(ISurfaceHolderCallback callback);
        void SetType(SurfaceType type);
        void SetFormat(Format format);
        Canvas LockCanvas();
        void UnlockCanvasAndPost(Canvas canvas);
    }

    /// <summary>Its holder's surface exists while the activity is resumed; the screen shows the last frame drawn on it.</summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { Holder = new SurfaceHolder(); }

        public ISurfaceHolder Holder { get; }
        public void SetSecure(bool isSecure) { }
        public void SetZOrderMediaOverlay(bool isMediaOverlay) { }

        internal override string Details() => ((SurfaceHolder)Holder).Frame == null ? "" : " frame " + ((SurfaceHolder)Holder).Frame;

        internal sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
            internal string Frame;

            public Surface Surface { get; private set; }
            public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);
            public void SetType(SurfaceType type) { }
            public void SetFormat(Format format) { }
            /// <summary>
            /// A canvas is returned even before the surface exists, where Android returns null.
            /// </summary>
            public Canvas LockCanvas() => new Canvas();
            public void UnlockCanvasAndPost(Canvas drawn) => Frame = drawn.Frame;

            internal void Create()
            {
                if (Surface != null) return;
                Surface = new Surface();
                callbacks.ForEach(c => c.SurfaceCreated(this));
                callbacks.ForEach(c => c.SurfaceChanged(this, Format.Translucent, Device.ScreenWidth, Device.ScreenHeight));
            }

            internal void Destroy()
            {
                if (Surface == null) return;
                callbacks.ForEach(c => c.SurfaceDestroyed(this));
                Surface = null;
            }
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace Android.Webkit
{
    /// <summary>Loads the app's assets (file:///android_asset/NAME); the screen shows the page as text.</summary>
    public class WebView : Android.Views.View
    {
        string page;

        public WebView(Context context) : base(context) { }

        public void LoadUrl(string url)
        {
            const string assets = "file:///android_asset/";
            // Any other URL gives an empty page, with nothing loaded.
            page = url.StartsWith(assets) ? File.ReadAllText(System.IO.Path.Combine(Device.BaseDir, "Assets", url.Substring(assets.Length))) : "";
        }

        internal override string Details() => " page " + Device.Quote(Device.PageText(page ?? ""));
    }
}

namespace Android.Graphics.Drawables { internal class NamespaceAnchor { } }

// Stand-in for Android.App: activities and their lifecycle on the device's one UI thread, the application
// context, and the dialogs that the device shows on its screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        readonly List<View> views = new List<View>();
        bool resumed;
        string title;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public string Title => title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? GetType().Name;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResId)
        {
            views.Clear();
            views.Add(LayoutInflater.Inflate(layoutResId, null));
        }

        public void AddContentView(View view, ViewGroup.LayoutParams @params) => views.Add(view);

        public View FindViewById(int id) => views.Select(v => v.FindViewById(id)).FirstOrDefault(v => v != null);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetTitle(int titleId) => title = Device.GetString(titleId);

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Device.Post(() => Device.Remove(this));
        }

        /// <summary>
        /// Recreate pauses this same instance, runs OnCreate on it again with a null bundle and
        /// resumes it, so its fields survive; Android instead destroys the activity and builds a
        /// new instance.
        /// </summary>
        public void Recreate() => Device.Post(() => { Pause(); Create(); Resume(); });

        public void RunOnUiThread(Action action)
        {
            if (Device.OnUiThread) action();
            else Device.Post(action);
        }

        internal IEnumerable<View> Views() => views;

        internal void Create() => OnCreate(null);

        internal void Resume()
        {
            if (resumed || !Device.Stack.Contains(this)) return;
            resumed = true;
            OnResume();
            foreach (var surface in views.SelectMany(v => v.Flatten()).OfType<SurfaceView>()) ((SurfaceView.SurfaceHolder)surface.Holder).Create();
        }

        internal void Pause()
        {
            if (!resumed) return;
            resumed = false;
            OnPause();
            foreach (var surface in views.SelectMany(v => v.Flatten()).OfType<SurfaceView>()) ((SurfaceView.SurfaceHolder)surface.Holder).Destroy();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { }

        public bool IsShowing => Device.Showing(this);
        public void Show() => Device.Show(this);
        public void Dismiss() => Device.Hide(this);

        internal virtual string Describe() => "dialog";
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class AlertDialog : Dialog
    {
        internal string title, message;
        internal readonly Dictionary<string, (string text, EventHandler<DialogClickEventArgs> handler)> buttons =
            new Dictionary<string, (string, EventHandler<DialogClickEventArgs>)>();

        public const int ThemeHoloLight = 3;

        protected AlertDialog(Context context) : base(context) { }

        internal bool Press(string which)
        {
            if (!buttons.TryGetValue(which, out var button)) return false;
            Dismiss();
            button.handler?.Invoke(this, new DialogClickEventArgs(which == "positive" ? -1 : which == "negative" ? -2 : -3));
            return true;
        }

        internal override string Describe() =>
            "dialog:" + (title == null ? "" : " title " + Device.Quote(title)) + (message == null ? "" : " message " + Device.Quote(message)) +
            string.Concat(new[] { "positive", "negative", "neutral" }.Where(buttons.ContainsKey).Select(b => " [" + b + ": " + buttons[b].text + "]"));

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }
            /// <summary>
            /// The theme is ignored here, while Android applies it to the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons["positive"] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons["negative"] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.buttons["neutral"] = (text, handler); return this; }
            /// <summary>
            /// Each call hands back the one dialog this builder filled, whereas Android's Builder
            /// creates a new dialog on every call.
            /// </summary>
            public AlertDialog Create() => dialog;
        }
    }

    public enum ProgressDialogStyle { Spinner, Horizontal }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        /// <summary>
        /// The style is ignored here, unlike Android, which switches between a spinner and a bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetMessage(string text) => message = text;
        /// <summary>
        /// Ignored here; on Android the flag decides whether the back key can cancel the dialog.
        /// </summary>
        public void SetCancelable(bool flag) { }

        internal override string Describe() => "progress: " + message;
    }
}

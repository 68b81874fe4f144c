// Stand-in for the phone itself: the one UI thread, the activity stack, the storage folder, the screen
// (dialogs, toasts, progress, permission prompt) and the commands a tester types in place of touches.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static class Device
    {
        public const int ScreenWidth = 1080;
        public const int ScreenHeight = 1920;

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int working;     // actions queued or running on the UI thread
        static int busy;        // work under way elsewhere: HTTP requests, decoding, the camera, OCR
        static long stamp;      // changes whenever anything happens
        static readonly object screenLock = new object();

        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<(Activity activity, string[] permissions, int code)> Prompts = new List<(Activity, string[], int)>();
        internal static readonly List<string> Crashes = new List<string>();

        public static string Storage { get; private set; }
        public static string Lens { get; set; }
        public static string Network { get; set; } = "wifi";
        internal static string BaseDir => AppContext.BaseDirectory;
        internal static Type ResourceClass;

        internal static bool OnUiThread => Thread.CurrentThread == uiThread;

        /// <summary>Starts the app at its launcher activity, then runs one command a line until quit or the end of input.</summary>
        public static void Run(Assembly app, TextReader input, TextWriter output)
        {
            Start(app);
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => Launch(new Intent(Application.Context, launcher)));
            WaitIdle();
            output.Write(Screen());
            output.Flush();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                string error = null;
                Post(() => error = Command(line));
                WaitIdle();
                output.WriteLine("> " + line);
                if (error != null) output.WriteLine("! " + error);
                output.Write(Screen());
                output.Flush();
            }
        }

        static void Start(Assembly app)
        {
            Storage = Path.GetFullPath(Environment.GetEnvironmentVariable("SIMREGISTER_STORAGE") ?? "storage");
            Directory.CreateDirectory(Storage);
            ResourceClass = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            HttpWatch.Start();
            uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            uiThread.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // An exception is listed as a crash and the loop goes on, unlike Android, which
                // ends the app on an uncaught exception on the UI thread.
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally { Interlocked.Decrement(ref working); Interlocked.Increment(ref stamp); }
            }
        }

        internal static void Crash(Exception e)
        {
            lock (screenLock) Crashes.Add(e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref working);
            Interlocked.Increment(ref stamp);
            queue.Add(action);
        }

        /// <summary>Marks work under way off the UI thread, so the device waits for it before it prints the screen.</summary>
        internal static IDisposable Busy()
        {
            Interlocked.Increment(ref busy);
            Interlocked.Increment(ref stamp);
            return new Done();
        }

        sealed class Done : IDisposable
        {
            int once;
            public void Dispose()
            {
                if (Interlocked.Exchange(ref once, 1) == 0) { Interlocked.Decrement(ref busy); Interlocked.Increment(ref stamp); }
            }
        }

        /// <summary>Idle: nothing queued, nothing under way, no work waiting for the thread pool, and nothing has happened for a short while.</summary>
        public static void WaitIdle(int quietMs = 200, int timeoutMs = 90000)
        {
            var clock = Stopwatch.StartNew();
            long seen = -1;
            var quiet = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(10);
                long now = Interlocked.Read(ref stamp);
                if (now != seen || working > 0 || busy > 0 || ThreadPool.PendingWorkItemCount > 0) { seen = now; quiet.Restart(); continue; }
                if (quiet.ElapsedMilliseconds >= quietMs) return;
            }
        }

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnUiThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Device.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---------------------------------------------------------------- activities
        internal static Activity Top => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;

        internal static void Launch(Intent intent)
        {
            var below = Top;
            var activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            below?.Pause();
            Stack.Add(activity);
            activity.Create();
            if (activity.IsFinishing) { Stack.Remove(activity); Top?.Resume(); return; }
            activity.Resume();
        }

        internal static void Remove(Activity activity)
        {
            bool wasTop = Top == activity;
            activity.Pause();
            Stack.Remove(activity);
            if (wasTop) Top?.Resume();
        }

        // ---------------------------------------------------------------- dialogs, toasts, permissions
        internal static void Show(Dialog dialog) { lock (screenLock) { Dialogs.Remove(dialog); Dialogs.Add(dialog); } Interlocked.Increment(ref stamp); }
        internal static void Hide(Dialog dialog) { lock (screenLock) Dialogs.Remove(dialog); Interlocked.Increment(ref stamp); }
        internal static bool Showing(Dialog dialog) { lock (screenLock) return Dialogs.Contains(dialog); }
        internal static void Toast(string text) { lock (screenLock) Toasts.Add(text); Interlocked.Increment(ref stamp); }

        static readonly string GrantsFile = "permissions.txt";

        internal static bool Granted(string permission) =>
            File.Exists(Path.Combine(Storage, GrantsFile)) && File.ReadAllLines(Path.Combine(Storage, GrantsFile)).Contains(permission);

        static readonly Lazy<XDocument> manifest = new Lazy<XDocument>(() => XDocument.Load(Path.Combine(BaseDir, "Properties", "AndroidManifest.xml")));

        /// <summary>Whether the manifest, read once, asks for the permission.</summary>
        internal static bool Declared(string permission) =>
            manifest.Value.Descendants("uses-permission")
                .Any(e => (string)e.Attribute(XName.Get("name", "http://schemas.android.com/apk/res/android")) == permission);

        internal static void RequestPermissions(Activity activity, string[] permissions, int code)
        {
            if (permissions.All(Granted) || !permissions.All(Declared))
            {
                var results = permissions.Select(p => Granted(p) ? Permission.Granted : Permission.Denied).ToArray();
                Post(() => activity.OnRequestPermissionsResult(code, permissions, results));
                return;
            }
            lock (screenLock) Prompts.Add((activity, permissions, code));
        }

        static string Answer(bool allow)
        {
            if (Prompts.Count == 0) return "no permission prompt is open";
            var (activity, permissions, code) = Prompts[0];
            lock (screenLock) Prompts.RemoveAt(0);
            // One answer covers every permission in the request, unlike Android, where each can be
            // allowed or denied on its own.
            if (allow) File.AppendAllLines(Path.Combine(Storage, GrantsFile), permissions.Where(p => !Granted(p)));
            activity.OnRequestPermissionsResult(code, permissions, permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
            return null;
        }

        // ---------------------------------------------------------------- resources
        static Dictionary<int, (string kind, string name)> names;

        internal static (string kind, string name) NameOf(int id)
        {
            if (names == null)
            {
                var map = new Dictionary<int, (string, string)>();
                foreach (var kind in ResourceClass.GetNestedTypes())
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                        map[(int)f.GetRawConstantValue()] = (kind.Name, f.Name);
                names = map;
            }
            return names.TryGetValue(id, out var n) ? n : (null, null);
        }

        internal static int IdOf(string kind, string name)
        {
            var f = ResourceClass.GetNestedType(kind)?.GetField(name);
            return f == null ? 0 : (int)f.GetRawConstantValue();
        }

        static readonly ConcurrentDictionary<string, XDocument> values = new ConcurrentDictionary<string, XDocument>();

        /// <summary>A values file, read once.</summary>
        static XDocument Values(string file) => values.GetOrAdd(file, f => XDocument.Load(Path.Combine(BaseDir, "Resources", "values", f)));

        internal static string GetString(int id) => GetString(NameOf(id).name);

        internal static string GetString(string name)
        {
            var e = Values("Strings.xml").Root.Elements("string").FirstOrDefault(s => (string)s.Attribute("name") == name)
                ?? throw new KeyNotFoundException("no string resource " + name);
            return e.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
        }

        internal static string[] GetStringArray(int id) =>
            Values("arrays.xml").Root.Elements("string-array").First(s => (string)s.Attribute("name") == NameOf(id).name)
                .Elements("item").Select(i => i.Value).ToArray();

        internal static string Resolve(string value)
        {
            if (value != null && value.StartsWith("@string/")) return GetString(value.Substring(8));
            return value;
        }

        // ---------------------------------------------------------------- commands
        static View Find(string id)
        {
            var top = Top ?? throw new InvalidOperationException("no activity is open");
            int n = IdOf("Id", id);
            var view = (n == 0 ? null : top.FindViewById(n)) ?? throw new InvalidOperationException("no view " + id + " on this screen");
            return top.Views().Any(v => Shown(v, view)) ? view : throw new InvalidOperationException(id + " is not shown");
        }

        static bool Shown(View root, View target) =>
            root.Visibility == ViewStates.Visible && (root == target || root.ChildViews.Any(c => Shown(c, target)));

        static string Command(string line)
        {
            lock (screenLock) { Toasts.Clear(); Crashes.Clear(); }
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    case "tap" when words.Length == 2:
                        Find(words[1]).Touch();
                        return null;
                    case "tap" when words.Length == 4:
                        var list = (ListView)Find(words[1]);
                        var row = list.Row(int.Parse(words[2]));
                        (row.FindViewById(IdOf("Id", words[3])) ?? throw new InvalidOperationException("no view " + words[3] + " in the row")).Touch();
                        return null;
                    case "type" when words.Length >= 2:
                        ((TextView)Find(words[1])).Text = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) ?? "";
                        return null;
                    case "pick" when words.Length == 3:
                        ((Spinner)Find(words[1])).Pick(int.Parse(words[2]));
                        return null;
                    case "item" when words.Length == 3:
                        ((ListView)Find(words[1])).ClickRow(int.Parse(words[2]));
                        return null;
                    case "dialog" when words.Length == 2:
                        AlertDialog dialog;
                        lock (screenLock) dialog = Dialogs.OfType<AlertDialog>().LastOrDefault(d => !(d is ProgressDialog));
                        if (dialog == null) return "no dialog is open";
                        return dialog.Press(words[1]) ? null : "the dialog has no " + words[1] + " button";
                    case "allow": return Answer(true);
                    case "deny": return Answer(false);
                    case "back":
                        if (Top == null) return "the app is closed";
                        Top.OnBackPressed();
                        return null;
                    case "lens" when words.Length >= 2:
                        var file = Path.GetFullPath(line.Substring(5).Trim());
                        if (!File.Exists(file)) return "no file " + file;
                        Lens = file;
                        return null;
                    case "network" when words.Length == 2 && (words[1] == "wifi" || words[1] == "cell" || words[1] == "none"):
                        Network = words[1];
                        return null;
                    case "screen": return null;
                }
                return "unknown command: " + line;
            }
            catch (Exception e) when (e is InvalidOperationException || e is InvalidCastException || e is FormatException || e is ArgumentOutOfRangeException)
            {
                return e.Message;
            }
        }

        // ---------------------------------------------------------------- the screen
        public static string Screen()
        {
            var s = new StringBuilder();
            var top = Top;
            if (top == null) s.AppendLine("screen: none, the app is closed");
            else
            {
                s.AppendLine("screen: " + top.Title);
                foreach (var v in top.Views()) Describe(v, s, "  ");
            }
            lock (screenLock)
            {
                foreach (var d in Dialogs) s.AppendLine(d.Describe());
                foreach (var p in Prompts.Take(1)) s.AppendLine("permission: allow SIM Register to use " + string.Join(", ", p.permissions) + "? (allow / deny)");
                foreach (var t in Toasts) s.AppendLine("toast: " + t);
                foreach (var c in Crashes) s.AppendLine("crash: " + c);
            }
            s.AppendLine("--");
            return s.ToString();
        }

        static void Describe(View v, StringBuilder s, string indent)
        {
            if (v.Id != 0) s.AppendLine(indent + v.Describe());
            if (v.Visibility == ViewStates.Gone) return;
            if (v is ListView list)
                for (int i = 0; i < list.Count; i++)
                    s.AppendLine(indent + "  row " + i + ": " + string.Join(" | ", list.Row(i).Flatten().Where(c => c.Id != 0).Select(c => c.Describe())));
            else
                foreach (var c in v.ChildViews) Describe(c, s, indent);
        }

        internal static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

        internal static string PageText(string html) =>
            Regex.Replace(Regex.Replace(html, "<[^>]+>", " "), @"\s+", " ").Trim();
    }

    /// <summary>Counts the HTTP requests under way, from the events that System.Net.Http writes.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly ConcurrentDictionary<object, IDisposable> open = new ConcurrentDictionary<object, IDisposable>();

        internal static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
            if (request == null) return;
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") open[request] = Device.Busy();
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop" && open.TryRemove(request, out var done)) done.Dispose();
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}

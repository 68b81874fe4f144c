// Stand-in for Android's contexts, intents, resources, preferences, permissions and network state: what the
// app calls, kept in the device's storage folder and read from the app's resource files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The platform's own resources.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";

        public Resources Resources => Resources.Instance;
        /// <summary>
        /// Returns the context itself, whereas Android's activities and other wrappers return the
        /// context they wrap.
        /// </summary>
        public Context BaseContext => this;
        public AssetManager Assets { get; } = new AssetManager();
        public PackageManager PackageManager { get; } = new PackageManager();

        public void StartActivity(Intent intent) => Device.Post(() => Device.Launch(intent));
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// The type argument is ignored, so every type shares the one files folder; Android gives a
        /// subfolder for each non-null type.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = new Java.IO.File(Path.Combine(Device.Storage, "files"));
            dir.Mkdirs();
            return dir;
        }

        /// <summary>
        /// Only the connectivity service exists here and any other name gives null, while Android
        /// returns a service for each of its known names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == ConnectivityService ? new ConnectivityManager() : null;
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(Context context, Type type) { ActivityType = type; }
        public Intent(string action) { Action = action; }

        public string Action { get; }
        internal Type ActivityType { get; }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences kept as JSON in the storage folder; an editor's changes land on Commit or Apply.</summary>
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly object sync = new object();
        string File => Path.Combine(Device.Storage, "preferences.json");

        JObject Load() => System.IO.File.Exists(File) ? JObject.Parse(System.IO.File.ReadAllText(File)) : new JObject();

        public string GetString(string key, string defValue) { lock (sync) return Load().Value<string>(key) ?? defValue; }
        public int GetInt(string key, int defValue) { lock (sync) return Load().Value<int?>(key) ?? defValue; }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<JObject>> changes = new List<Action<JObject>>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes.Add(o => o[key] = value); return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes.Add(o => o[key] = value); return this; }
            public ISharedPreferencesEditor Remove(string key) { changes.Add(o => o.Remove(key)); return this; }
            /// <summary>
            /// Apply writes at once, like Commit; Android's Apply updates memory and writes to disk
            /// in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (sync)
                {
                    var o = prefs.Load();
                    changes.ForEach(c => c(o));
                    changes.Clear();
                    System.IO.File.WriteAllText(prefs.File, o.ToString(Formatting.Indented));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The phone has a camera app, and nothing else that the app asks for.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Action == Android.Provider.MediaStore.ActionImageCapture ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; private set; }
        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    /// <summary>Strings and arrays come from the app's Resources/values files.</summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public Configuration Configuration { get; } = new Configuration();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetText(int id) => Device.GetString(id);
        /// <summary>
        /// Does nothing, so a changed locale never reaches the strings; Android applies the new
        /// configuration to its resources.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) { }
        /// <summary>
        /// Always 0, which Android gives only when no resource has that name.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
        /// <summary>
        /// Always 0 here, while Android returns the dimension's size in pixels.
        /// </summary>
        public int GetDimensionPixelSize(int id) => 0;
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => System.IO.File.OpenRead(Path.Combine(Device.BaseDir, "Assets", fileName));
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new Android.Content.SharedPreferences();
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
    }
}

namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type { get; internal set; }
    }

    /// <summary>Reports the network that the device's `network` command set.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo =>
            Device.Network == "none" ? null : new NetworkInfo { Type = Device.Network == "wifi" ? ConnectivityType.Wifi : ConnectivityType.Mobile };
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => Device.ScreenWidth;
        public int HeightPixels => Device.ScreenHeight;
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();

        internal void Put(int key, Java.Lang.Object value) => items[key] = value;
        public int Size() => items.Count;
        public int KeyAt(int index) => items.Keys.ElementAt(index);
        public Java.Lang.Object Get(int key) => items.TryGetValue(key, out var v) ? v : null;
    }
}

namespace Android.Locations { internal class NamespaceAnchor { } }

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Device.Granted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V4.Content.Res { internal class NamespaceAnchor { } }
namespace Android.Support.V7.App { internal class NamespaceAnchor { } }

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Device.RequestPermissions(activity, permissions, requestCode);
    }
}

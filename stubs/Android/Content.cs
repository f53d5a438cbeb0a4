// Stand-in for Android.Content, Android.Content.PM, Android.Net and Android.Preferences: contexts, intents,
// receivers, clipboard, content URIs, shared preferences kept in a file, package info from the manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using AndroidHost;
using Newtonsoft.Json;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Host.Manifest.Package;
        public PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public Java.IO.File FilesDir => Host.Folder("files");
        public Java.IO.File GetDir(string name, FileCreationMode mode) => Host.Folder("app_" + name);
        /// <summary>
        /// The type argument is ignored: this stub always gives the files folder itself, while
        /// Android gives a subfolder named by a non-null type.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type) => Host.Folder("external/Android/data/" + PackageName + "/files");
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public string GetString(int resId) => Host.Resources.String(resId);
        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1, null);
        /// <summary>
        /// Only "clipboard" gives a service here; every other name gives null, while Android
        /// returns its other system services.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == "clipboard" ? ClipboardManager.Instance : null;
        /// <summary>
        /// Always returns null here; Android returns the current sticky broadcast that matches the
        /// filter, if there is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.RegisterReceiver(this, receiver, filter); return null; }
        public void UnregisterReceiver(BroadcastReceiver receiver) => Host.UnregisterReceiver(receiver);
        public void SendBroadcast(Intent intent) => Host.SendBroadcast(intent);
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri data) { Action = action; Data = data; }
        public Intent(Context context, System.Type type) { Component = type; }
        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Package = other.Package;
            Component = other.Component;
            Flags = other.Flags;
            Categories = new List<string>(other.Categories);
            extras = new Bundle(other.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public System.Type Component { get; private set; }
        public ActivityFlags Flags { get; set; }
        /// <summary>
        /// Never null here and keeps duplicates, unlike Android, whose categories form a set and
        /// are null when none was added.
        /// </summary>
        public IList<string> Categories { get; private set; } = new List<string>();
        /// <summary>
        /// Gives the intent's own bundle, so changes made through it change the intent; Android
        /// returns a copy.
        /// </summary>
        public Bundle Extras => extras.KeySet().Count == 0 ? null : extras;

        public Intent SetClass(Context context, System.Type type) { Component = type; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        /// <summary>
        /// Setting the type here leaves Data as it is, and SetData leaves Type; on Android each of
        /// them clears the other.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent PutExtra(string name, string value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => extras.GetString(name);
        public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// Writes every extra's key and value, while Android's text shows only that extras exist; a
        /// component shows here as the class name alone.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Package != null) parts.Add("pkg=" + Package);
            if (Component != null) parts.Add("cmp=" + Component.Name);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            foreach (var key in extras.KeySet()) parts.Add(key + "=" + extras.Get(key));
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();
        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }
        public string Text { get; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();
        public ClipData PrimaryClip { get; set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var path = Host.FileOfUri(uri);
            if (path == null || !File.Exists(path)) throw new Java.IO.FileNotFoundException(uri.ToString());
            // The app's provider opens the file as the app, which (unlike this host's user) needs the owner's read permission.
            if (mode.Contains('r') && !File.GetUnixFileMode(path).HasFlag(UnixFileMode.UserRead))
                throw new Java.IO.FileNotFoundException(path + ": open failed: EACCES (Permission denied)");
            return new ParcelFileDescriptor(path);
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    // Preferences kept as JSON in the host's data folder, one file per name, written on every apply.
    internal class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> opened = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, object> values;

        private SharedPreferences(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                : new Dictionary<string, object>();
        }

        internal static ISharedPreferences Get(string name)
        {
            lock (opened)
            {
                var path = Path.Combine(Host.Folder("shared_prefs").Path, name + ".json");
                if (!opened.TryGetValue(path, out var prefs)) opened[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        internal static void Reset() { lock (opened) opened.Clear(); }

        private T Value<T>(string key, T defValue, Func<object, T> convert)
        {
            lock (values) return values.TryGetValue(key, out var v) && v != null ? convert(v) : defValue;
        }

        public string GetString(string key, string defValue) => Value(key, defValue, v => v.ToString());
        /// <summary>
        /// Converts whatever is stored, such as the string "5", where Android throws
        /// ClassCastException for a value of another type.
        /// </summary>
        public int GetInt(string key, int defValue) => Value(key, defValue, Convert.ToInt32);
        public bool GetBoolean(string key, bool defValue) => Value(key, defValue, Convert.ToBoolean);
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }
            /// <summary>
            /// Writes the file synchronously, and Commit returns true or throws; Android applies in
            /// the background and its Commit returns false when a write fails.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var change in changes)
                    {
                        if (change.Value == null) prefs.values.Remove(change.Key);
                        else prefs.values[change.Key] = change.Value;
                    }
                    File.WriteAllText(prefs.path, JsonConvert.SerializeObject(prefs.values, Formatting.Indented));
                }
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        // The app ships no assets folder here: every asset is missing, as on a device without it.
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // An unknown package throws InvalidOperationException here, not
            // PackageManager.NameNotFoundException, and the flags are ignored.
            if (packageName != Host.Manifest.Package) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = packageName, VersionName = Host.Manifest.VersionName, VersionCode = Host.Manifest.VersionCode };
        }

        // The app's own launcher activity, another installed app's main entry, or null when no such app is installed.
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName == Host.Manifest.Package)
                return new Intent(Intent.ActionMain).SetClass(null, Host.LauncherActivity).SetPackage(packageName);
            // For another installed app, this intent holds only the action and the package,
            // without the launcher activity that Android names in it.
            return Host.InstalledApps.Contains(packageName) ? new Intent(Intent.ActionMain).SetPackage(packageName) : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;
        private Uri(string text) { this.text = text; }

        public static Uri Parse(string text) => new Uri(text);
        /// <summary>
        /// The parts are joined as given, while Android's FromParts encodes them.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri other && other.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            context.GetSharedPreferences(AndroidHost.Host.Manifest.Package + "_preferences", Android.Content.FileCreationMode.Private);
    }
}

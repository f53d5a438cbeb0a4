// Stand-in for the Android host itself: the app's process (data folders, manifest, resources, installed apps,
// broadcasts, crashes). Activities, screens and what the user does are in the other Host files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace AndroidHost
{
    public static partial class Host
    {
        private static string dataDir = Path.Combine(Path.GetTempPath(), "sytania-host");
        private static readonly Dictionary<string, string> contentUris = new Dictionary<string, string>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static Android.App.Application app;

        public static string DataDir => dataDir;
        public static Android.App.Application App => app ?? (app = new Android.App.Application());
        public static AppManifest Manifest { get; } = new AppManifest();
        public static AppResources Resources { get; } = new AppResources();
        public static List<Exception> Crashes { get; } = new List<Exception>();

        // Other apps on the device, by package name (their launch intents are sent out).
        public static HashSet<string> InstalledApps { get; } = new HashSet<string>();

        // The main thread: every UI callback runs on it.
        public static Looper Main => Looper.MainLooper;

        // A fresh device: the app's data, devices, screens and records are gone (as after reinstalling the app).
        public static void Reset(string newDataDir = null)
        {
            Main.Run(() =>
            {
                foreach (var activity in stack.ToList())
                {
                    try { Destroy(activity); }
                    catch (Exception e) { Crash(e); }
                }
            });
            // The app's own teardown finishes before the device is wiped; what it left waiting never runs.
            Idle();
            Main.Run(Main.Clear);
            if (newDataDir != null) dataDir = newDataDir;
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
            SharedPreferences.Reset();
            Devices.Reset();
            lock (contentUris) contentUris.Clear();
            lock (receivers) receivers.Clear();
            InstalledApps.Clear();
            Crashes.Clear();
            ZXing.Mobile.MobileBarcodeScanner.InFrontOfCamera = null;
            ResetRecords();
        }

        public static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(dataDir, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal static void Crash(Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Console.Error.WriteLine("CRASH on the main thread: " + e);
        }

        // A content URI for a file, as a document provider or FileProvider hands out.
        public static Android.Net.Uri ContentUri(string authority, string path)
        {
            // Only the file name goes into the URI, so two paths with the same name under one
            // authority share a URI and the later one wins; a FileProvider URI also carries the
            // path below its configured root.
            var uri = Android.Net.Uri.Parse("content://" + authority + "/" + Path.GetFileName(path));
            lock (contentUris) contentUris[uri.ToString()] = path;
            return uri;
        }

        internal static string FileOfUri(Android.Net.Uri uri)
        {
            // The path is the rest of the URI as written, with percent escapes left in, whereas
            // Android's Uri.getPath decodes them.
            if (uri.Scheme == "file") return uri.ToString().Substring("file://".Length);
            lock (contentUris) return contentUris.TryGetValue(uri.ToString(), out var path) ? path : null;
        }

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((context, receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0) throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        // Delivers a broadcast to the receivers registered for its action, on the main thread.
        public static void SendBroadcast(Intent intent)
        {
            List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> targets;
            lock (receivers) targets = receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            // Only the action is matched, unlike Android, which also checks the filter's
            // categories and data.
            foreach (var target in targets) Main.Post(() => target.Receiver.OnReceive(target.Context, intent));
        }
    }

    // The app's AndroidManifest.xml as shipped beside the program.
    public class AppManifest
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private readonly Lazy<XElement> root = new Lazy<XElement>(() => XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")));

        public string Package => (string)root.Value.Attribute("package");
        public string VersionName => (string)root.Value.Attribute(android + "versionName");
        public int VersionCode => (int)root.Value.Attribute(android + "versionCode");
        public string Icon => (string)root.Value.Element("application")?.Attribute(android + "icon");

        public IEnumerable<string> ProviderAuthorities =>
            root.Value.Descendants("provider").Select(p => (string)p.Attribute(android + "authorities"));
    }

    // The app's resources: ids from the Resource class aapt generated, values from the res folder shipped beside the program.
    public class AppResources
    {
        private readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        private readonly Lazy<Dictionary<string, string>> strings;
        private readonly Lazy<Dictionary<string, int>> colors;

        public AppResources()
        {
            strings = new Lazy<Dictionary<string, string>>(() => Values("strings.xml", "string").ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value)));
            // A short form is padded rather than expanded: "#F00" becomes FFFFFF00 here, where
            // Android reads it as FFFF0000.
            colors = new Lazy<Dictionary<string, int>>(() => Values("colors.xml", "color").ToDictionary(e => (string)e.Attribute("name"), e => Convert.ToInt32(e.Value.TrimStart('#').PadLeft(8, 'F'), 16)));
        }

        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        private static IEnumerable<XElement> Values(string file, string element) =>
            XElement.Load(Path.Combine(Folder, "values", file)).Elements(element);

        private static string Unescape(string value) => value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        private Dictionary<string, int> Table(string kind)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(kind, out var table))
                {
                    var type = Assembly.GetExecutingAssembly().GetType("SytaNia.Resource+" + kind);
                    table = type == null ? new Dictionary<string, int>()
                        : type.GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
                    ids[kind] = table;
                }
                return table;
            }
        }

        public int Id(string kind, string name) => Table(kind).TryGetValue(name, out var id) ? id : 0;
        public string Name(string kind, int id) => Table(kind).FirstOrDefault(x => x.Value == id).Key;

        public string String(int id)
        {
            var name = Name("String", id) ?? throw new InvalidOperationException("Resources$NotFoundException: String resource ID #0x" + id.ToString("x"));
            return strings.Value[name];
        }

        public int Color(int id) => colors.Value[Name("Color", id)];

        // "@string/x" as its text; anything else as written.
        public string Text(string value) =>
            value != null && value.StartsWith("@string/") ? strings.Value[value.Substring(8)] : value;

        public XElement Xml(string kind, int id)
        {
            var name = Name(kind, id) ?? throw new InvalidOperationException("Resources$NotFoundException: " + kind + " ID #0x" + id.ToString("x"));
            return XElement.Load(Path.Combine(Folder, kind.ToLowerInvariant(), name + ".xml"));
        }
    }
}

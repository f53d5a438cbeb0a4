// Stand-in for Android.Webkit: a WebView with no renderer. It records the URLs it loads and the scripts it runs,
// keeps cookies, asks its client for HTTP-auth logins, and lets the host call the page's JavaScript interfaces
// ([JavascriptInterface] methods, by name and argument count, on a background thread as the page's script would).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class HttpAuthHandler : Java.Lang.Object
    {
        public string User { get; private set; }
        public string Password { get; private set; }
        public bool Cancelled { get; private set; }
        public void Proceed(string username, string password) { User = username; Password = password; }
        public void Cancel() => Cancelled = true;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedHttpAuthRequest(WebView view, HttpAuthHandler handler, string host, string realm) => handler.Cancel();
        public virtual void OnReceivedError(WebView view, int errorCode, string description, string failingUrl) { }
    }

    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetCookie(string url, string value) { lock (cookies) cookies[url] = value; }
        public string GetCookie(string url) { lock (cookies) return cookies.TryGetValue(url, out var v) ? v : null; }
        public void RemoveAllCookies(IValueCallback callback) { lock (cookies) cookies.Clear(); }
    }

    public class WebView : ViewGroup
    {
        private readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebView(Context context) : base(context) { }

        public string Url { get; private set; }
        public WebViewClient Client { get; private set; } = new WebViewClient();
        public List<string> Scripts { get; } = new List<string>();

        public void LoadUrl(string url) => Url = url;
        public void SetWebViewClient(WebViewClient client) => Client = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            lock (Scripts) Scripts.Add(script);
            AndroidHost.Host.RecordScript(script);
        }

        // The page calls window.<name>.<method>(args): a [JavascriptInterface] method with that many parameters,
        // run on a background thread; strings are converted to the parameter types as the bridge does.
        public Task<string> CallInterface(string name, string method, params string[] args)
        {
            if (!interfaces.TryGetValue(name, out var target)) throw new InvalidOperationException("No JavaScript interface " + name);
            var m = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length && x.GetCustomAttribute<JavascriptInterfaceAttribute>() != null)
                ?? throw new MissingMethodException(name + "." + method + " with " + args.Length + " arguments");
            var values = m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray();
            return Task.Factory.StartNew(() => m.Invoke(target, values)?.ToString(), TaskCreationOptions.LongRunning);
        }

        internal override string Describe() => "WebView " + Url;
    }
}

/*
 * Puts a WebView in a FrameLayout for the POS page and attaches a private WebViewClient to it in
 * the constructor. The client reads the view's credential and log fields each time a callback
 * fires, so calls to SetLoginCredentials or SetLogService made after construction apply to later
 * challenges and errors. Every other public method passes straight through to the web view or the
 * cookie store.
 */
using Android.Content;
using Android.Webkit;
using Android.Widget;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;

namespace LSRetail.Omni.GUIExtensions.Android.Widget.Central
{
    // The view that holds the POS page: it logs the page's load errors, answers the server's HTTP-auth
    // login with the credentials set, and hands on cookies, URLs and JavaScript interfaces to its web view.
    public class CentralView : FrameLayout
    {
        private LogService logService;
        /// <summary>
        /// The client writes a load error only when Error is at or above this level. That holds for
        /// every defined LogLevel, since Error is the highest at 4, so only a missing log service
        /// stops the write.
        /// </summary>
        private LogLevel logLevel;
        private string user;
        private string password;

        public CentralView(Context context) : base(context)
        {
            WebView = new WebView(context);
            WebView.SetWebViewClient(new Client(this));
            AddView(WebView);
        }

        public WebView WebView { get; }

        public void SetLogService(LogService logService, LogLevel logLevel)
        {
            this.logService = logService;
            this.logLevel = logLevel;
        }

        public void SetLoginCredentials(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// CookieManager.Instance is shared by every WebView in the app, so this clears cookies for
        /// all of them, not just this view.
        /// </summary>
        public void ClearCookies() => CookieManager.Instance.RemoveAllCookies(null);
        public void LoadUrl(string url) => WebView.LoadUrl(url);
        public void AddJavaScriptInterface(Java.Lang.Object obj, string name) => WebView.AddJavascriptInterface(obj, name);

        private class Client : WebViewClient
        {
            private readonly CentralView view;

            public Client(CentralView view)
            {
                this.view = view;
            }

            /// <summary>
            /// Every challenge gets the same credentials, whatever the host or realm. If
            /// SetLoginCredentials was never called, null user and password are passed.
            /// </summary>
            public override void OnReceivedHttpAuthRequest(WebView webView, HttpAuthHandler handler, string host, string realm) =>
                handler.Proceed(view.user, view.password);

            public override void OnReceivedError(WebView webView, int errorCode, string description, string failingUrl)
            {
                if (view.logService != null && LogLevel.Error >= view.logLevel)
                {
                    view.logService.Write(LogLevel.Error, LogType.AppShell, "Page " + failingUrl + " failed: " + errorCode + " " + description);
                }
            }
        }
    }
}

/*
 * Hosts a web point-of-sale page in a full-screen web view and connects it to native payment,
 * barcode and printing services. OnCreate creates the log table, reads stored settings, loads the
 * page URL and registers a nested bridge object under the name "SytaNia". OnResume then sets up
 * the shared payment connection held in AppData and registers a scanner broadcast receiver, which
 * OnPause removes. Scans from broadcasts, volume keys or the payment service, and payment progress
 * messages, are pushed into page callbacks with EvaluateJavascript, while page-initiated payments
 * block the calling thread, waiting on a ManualResetEvent when a PIS terminal answers later
 * through OnNewIntent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Domain.DataModel.AppShell.NavObjects;
using Domain.DataModel.AppShell;
using SytaNia.Utils;
using LSPay.Domain.EFT;
using LSPay.Domain.ExternalAccessoryManagement;
using LSPay.Factory.Droid;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;
using LSRetail.Omni.GUIExtensions.Android.Widget.Central;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using Newtonsoft.Json;

namespace SytaNia.Activities
{
    /// <summary>
    /// Launcher entry with its own task affinity; AdjustPan pans the window instead of resizing it
    /// when the soft keyboard opens, so the page layout keeps its size.
    /// </summary>
    [Activity (MainLauncher = true,
                Icon = "@drawable/ic_launcher",
                Theme = "@style/ApplicationThemeNoActionBar",
                WindowSoftInputMode = SoftInput.AdjustPan,
                TaskAffinity = "AppShell.Activities.WebViewActivity")]
    public class WebViewActivity : Base.BaseActivity
    {
        /// <summary>
        /// Callback signature for a failed page load, carrying the URL, an error code and a
        /// description.
        /// </summary>
        public delegate void WebPageLoadFailed(string url, string errorCode, string description);
        
        private CentralView centralView;
        private ProgressBar progressBar;
        private bool showUrlFailedView;
        /// <summary>
        /// Set by the first back press and cleared by a handler posted for 2000 ms later; a second
        /// press while it is still set closes the activity.
        /// </summary>
        private bool backPressedOnce;
        /// <summary>
        /// True only while this instance owns a payment connection it created in
        /// InitPaymentConnection; TerminatePaymentConnection checks and clears it, so teardown runs
        /// at most once for each setup and never for a connection another instance created.
        /// </summary>
        private bool paymentConnectionInitialized;
        /// <summary>
        /// Created once in OnCreate and registered and unregistered in matching OnResume and
        /// OnPause calls; it forwards each broadcast to BroadcastReceived.
        /// </summary>
        private BroadcastReceiver receiver;
        /// <summary>
        /// Kept so that OnNewIntent can pass terminal responses to a bridge call that is blocked
        /// waiting for them.
        /// </summary>
        private MyJSInterface jsInterface;

        protected override void OnCreate (Bundle savedInstanceState)
        {
            // Immersive sticky full-screen mode hides the status and navigation bars; they
            // reappear briefly on a swipe and then hide again.
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.ImmersiveSticky | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation);

            // Creates the log table when it is missing, before the log service is attached below,
            // so that log writes have a table; CREATEDATE fills itself with the local time when no
            // value is given.
            DB.CreateTables("",
                @"CREATE TABLE IF NOT EXISTS LOGTABLE(
                                                ID	integer PRIMARY KEY AUTOINCREMENT NOT NULL,
	                                            LOGLEVEL	smallint NOT NULL,
	                                            LOGTYPE	smallint NOT NULL,
	                                            MESSAGE	nvarchar(2000) NULL COLLATE NOCASE,
	                                            STACKTRACE	nvarchar(2000) NULL COLLATE NOCASE,
	                                            CREATEDATE	datetime NOT NULL DEFAULT (datetime('now', 'localtime')));");

            SetContentView (Resource.Layout.main);

            // Both views exist only after SetContentView has inflated the layout; calling
            // FindViewById earlier would return null.
            centralView = FindViewById<CentralView> (Resource.Id.WebView);
            progressBar = FindViewById<ProgressBar> (Resource.Id.progressBar);

            // The log level is stored as an integer preference, defaults to Debug and is cast back
            // to the enum here.
            centralView.SetLogService
                (new LSRetail.Omni.Domain.Services.Base.Logs.LogService(new LogRepository())
                , (LogLevel)PreferenceUtils.GetInt(this, "LogLevelLog", (int)LogLevel.Debug));

            // When the settings flag is set, cookies are cleared, so the page does not carry a web
            // session from before the settings were changed into the credentials set next.
            if (PreferenceUtils.GetBool(this, "SettingsOpened", false))
            {
                centralView.ClearCookies();
            }
            // Credentials come from preferences, with built-in defaults when none have been
            // stored.
            centralView.SetLoginCredentials(
                PreferenceUtils.GetString(this, "User", "demo-user"),
                PreferenceUtils.GetString(this, "Password", "<password>"));

            // The flag is cleared here, after it has been used, so the OnResume that follows a
            // fresh OnCreate sees false and does not reload; only a resume of an existing instance
            // after the flag was set again triggers Reload.
            PreferenceUtils.SetBool(this, "SettingsOpened", false);

            // The wrapper forwards each received intent to BroadcastReceived on this instance.
            receiver = new Receiver(BroadcastReceived);

            base.OnCreate(savedInstanceState);

            // The same preference value is loaded and then logged, so the log shows the URL that
            // was actually opened.
            centralView.LoadUrl(PreferenceUtils.GetUrl(this));
            LogService.Log(LogLevel.Debug, "NAV Url: " + PreferenceUtils.GetUrl(this));
            LogService.Log(LogLevel.Debug, "Info About User: Device - " + Xamarin.Essentials.DeviceInfo.Model + ", Manufacturer - " +
                                           Xamarin.Essentials.DeviceInfo.Manufacturer + ",  Version Number - " + Xamarin.Essentials.DeviceInfo.VersionString);

            // Browser script that represent methods which will be called Native C# 
            jsInterface = new MyJSInterface(this, centralView.WebView);
            // The page script reaches the exported bridge methods through this name; the bridge
            // also holds the inner web view so it can work with the page.
            centralView.AddJavaScriptInterface(jsInterface, "SytaNia");
        }

        protected override void OnResume ()
        {
            base.OnResume();

            // This is async void, so OnResume returns before the connection is ready; until it
            // finishes the page stays hidden and the progress bar is shown.
            this.InitPaymentConnection();

            // The filter matches only the scanner broadcast action; OnPause unregisters the
            // receiver, so these calls must stay paired, because unregistering a receiver that is
            // not registered throws.
            IntentFilter intentFilter = new IntentFilter();
            intentFilter.AddAction("LSRetail.Moto.TC55"); // Action: Scan Barcode
            RegisterReceiver(receiver, intentFilter);

            // When the flag is found set on resume, the activity restarts itself through Reload,
            // so OnCreate reads the changed settings again.
            if (PreferenceUtils.GetBool(this, "SettingsOpened", false))
            {
                Reload();
            }
        }

        /// <summary>
        /// A payment terminal delivers its result by sending a new intent to this activity; intents
        /// that carry no terminal response give null and are ignored.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Vanstone terminal (PIS)
            PaymentService eftService = PaymentService.GetPaymentService(this);
            TransactionResponse pisResponse = eftService.GetPisTransactionResponse(intent);
            if (pisResponse != null)
            {
                // Purchase, Refund and Void are handled the same way: the response is stored first
                // and then the event is set, so the bridge thread woken from WaitOne reads the new
                // value; other transaction types are not passed on.
                if (pisResponse.TransactionType == TransactionType.Purchase)
                {
                    this.jsInterface.pisResponse = pisResponse;
                    this.jsInterface.pisResponseReceived.Set();
                }
                else if (pisResponse.TransactionType == TransactionType.Refund)
                {
                    this.jsInterface.pisResponse = pisResponse;
                    this.jsInterface.pisResponseReceived.Set();
                }
                else if (pisResponse.TransactionType == TransactionType.Void)
                {
                    this.jsInterface.pisResponse = pisResponse;
                    this.jsInterface.pisResponseReceived.Set();
                }
            }
        }

        protected override void OnPause()
        {
            // Unregistering before base.OnPause stops scanner broadcasts from reaching a paused
            // activity; OnResume registers the receiver again.
            UnregisterReceiver(receiver);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // The returned Task is not awaited, so base.OnDestroy runs while the terminal
            // connection may still be closing.
            this.TerminatePaymentConnection();
            base.OnDestroy();
        }

        /// <summary>
        /// Two presses within 2000 ms are needed to leave. For example, a press at 0 s shows the
        /// toast and a press at 1.5 s exits, while a press at 2.5 s only shows the toast again.
        /// </summary>
        public override void OnBackPressed()
        {
            if (backPressedOnce)
            {
                base.OnBackPressed();
                return;
            }

            this.backPressedOnce = true;
            Toast.MakeText(this, Resource.String.pressBackExit, ToastLength.Short).Show();

            new Handler().PostDelayed(() =>
            {
                backPressedOnce = false;
            }, 2000);
        }

        /// <summary>
        /// Teardown is awaited first, so AppData.PaymentService is back to null and the new
        /// instance's InitPaymentConnection creates a fresh connection; the new instance is started
        /// before this one finishes.
        /// </summary>
        private async void Reload()
        {
            await this.TerminatePaymentConnection();
            Intent intent = new Intent();
            intent.SetClass(this, typeof(WebViewActivity));
            this.StartActivity(intent);
            this.Finish();
        }

        /// <summary>
        /// AppData.PaymentService is shared static state. When it is already set, this method
        /// returns without setting paymentConnectionInitialized, so this instance never tears down
        /// a connection it did not create.
        /// </summary>
        private async void InitPaymentConnection()
        {
            if (AppData.PaymentService != null)
            {
                return;
            }

            AppData.PaymentService = PaymentService.GetPaymentService();
            this.paymentConnectionInitialized = true;

            this.centralView.Visibility = ViewStates.Gone;
            this.progressBar.Visibility = ViewStates.Visible;

            // Handlers are attached before InitConnection so events raised while connecting are
            // already received; TerminatePaymentConnection removes the same three handlers.
            AppData.PaymentService.OnBarcodeScanned += this.HandleBarcodeScanned;
            AppData.PaymentService.OnConnectionChanged += this.ConnectionStatusChanged;
            AppData.PaymentService.OnProgressUpdate += this.ProgressUpdateReceived;

            await AppData.PaymentService.InitConnection();

            // Only for the swipe-only provider, the font asset is copied to private storage and
            // its absolute path is saved in preferences; an empty string is saved when the copy
            // fails.
            if (AppData.PaymentService.GetPaymentServiceProvider() == ExternalAccessoryType.SWIPE_ONLY)
            {
                string path = ExtractFont("Font/RobotoMono-Medium.ttf");
                PreferenceUtils.SetString(this,
                    "AltaPayFontPath", path);
            }

            // The page becomes visible again only after InitConnection has finished.
            this.progressBar.Visibility = ViewStates.Gone;
            this.centralView.Visibility = ViewStates.Visible;
        }

        private async Task TerminatePaymentConnection()
        {
            // Returns at once when this instance did not create the connection, which also covers
            // a second call such as Reload followed by OnDestroy.
            if (!this.paymentConnectionInitialized)
            {
                return;
            }
            this.paymentConnectionInitialized = false;
            // Handlers are removed before the connection is closed, so no callbacks reach an
            // activity that is finishing.
            AppData.PaymentService.OnBarcodeScanned -= this.HandleBarcodeScanned;
            AppData.PaymentService.OnConnectionChanged -= this.ConnectionStatusChanged;
            AppData.PaymentService.OnProgressUpdate -= this.ProgressUpdateReceived;

            await AppData.PaymentService.TerminateConnection();
            // Clearing the shared reference lets the next InitPaymentConnection, in this or a new
            // instance, set the connection up again.
            AppData.PaymentService = null;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Only key-down events are handled; anything else goes to the base class unchanged.
            if (e.Action != KeyEventActions.Down)
            {
                return base.OnKeyDown(keyCode, e);
            }

            switch (keyCode)
            {
                // Either volume key forces a scanner start; returning true consumes the key, so
                // the system volume is not changed.
                case Keycode.VolumeUp:
                case Keycode.VolumeDown:
                    this.StartBarcodeScanner(true);
                    return true;
                default:
                    return base.OnKeyDown(keyCode, e);
            }
        }

        /// <summary>
        /// Handles only the scanner action and reads the scanned text and label type from the
        /// intent extras.
        /// </summary>
        public virtual void BroadcastReceived(Intent intent)
        {
            string action = intent.Action;

            if (action == "LSRetail.Moto.TC55")
            {
                if (intent.Extras != null)
                {
                    // EAN13 is the fallback type. A label of "LABEL-TYPE-QRCODE" becomes QRCode; a
                    // missing label or any other label value stays EAN13.
                    BarcodeType scanDataType = BarcodeType.EAN13;
                    string scanData = intent.Extras.GetString("com.motorolasolutions.emdk.datawedge.data_string", String.Empty);
                    string scanLabelType = intent.Extras.GetString("com.motorolasolutions.emdk.datawedge.label_type", String.Empty);

                    if (!String.IsNullOrEmpty(scanLabelType))
                    {
                        if (scanLabelType == "LABEL-TYPE-QRCODE")
                        {
                            scanDataType = BarcodeType.QRCode;
                        }
                        else if (scanLabelType == "LABEL-TYPE-EAN13")
                        {
                            scanDataType = BarcodeType.EAN13;
                        }
                    }

                    // An empty or missing scan string is dropped and never reaches the page.
                    if (!String.IsNullOrEmpty(scanData))
                    {
                        this.HandleBarcodeScanned(scanData, scanDataType);
                    }
                }
            }
        }

        /// <summary>
        /// Can be raised off the UI thread, so the script call is posted to the UI thread, where
        /// web view calls must run.
        /// </summary>
        private void ProgressUpdateReceived(String message)
        {
            this.RunOnUiThread(() =>
            {
                // The message is serialized as a JSON string literal, so quotes and backslashes
                // are escaped before it is placed into script; null is sent as "".
                centralView.WebView.EvaluateJavascript(
                    "javascript:window.SytaNiaWebPOS.onEFTData('###SYTANIA', " + JsonConvert.SerializeObject(message ?? string.Empty) + ")", null);
            });
        }

        private void ConnectionStatusChanged(object sender, LSPay.Domain.ExternalAccessoryManagement.ConnectionStatus connectionStatus)
        {
            // The shared reference is assigned again from the factory on every status change
            // before the status is logged.
            AppData.PaymentService = PaymentService.GetPaymentService();
            LogService.Log(LogLevel.Debug, string.Format("ConnectionStatusChanged: {0}",
                AppData.PaymentService.PedConnectionStatus));

            switch (connectionStatus)
            {
                // On Connected the scanner is started without the force flag, so
                // StartBarcodeScanner checks OverrideScanEvent before starting it.
                case LSPay.Domain.ExternalAccessoryManagement.ConnectionStatus.Connected:
                    this.StartBarcodeScanner();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the service has no barcode scanner. A volume-key call always starts
        /// the scanner; an automatic call starts it only when the scanner does not override scan
        /// events itself.
        /// </summary>
        private async void StartBarcodeScanner(bool calledFromVolumeButton = false)
        {
            LogService.Log(LogLevel.Debug, "StartBarcodeScanner");

            PaymentService paymentService = PaymentService.GetPaymentService(this);
            if (paymentService.GetBarcodeScanner() != null)
            {
                // If we want to manually start barcode scanner by volume button, we have to always start scanner,
                // otherwise we check if we want to let the service itself listen to hardware button and 
                // start scanner automatically.
                if (calledFromVolumeButton || !paymentService.GetBarcodeScanner().OverrideScanEvent())
                {
                    // This is async void, so callers such as OnKeyDown return before the start
                    // completes, and the success line is logged only after it does.
                    await paymentService.StartBarcodeScanner();
                    LogService.Log(LogLevel.Debug, "StartBarcodeScanner: Success");
                }
            }
        }

        /// <summary>
        /// Gets the service from the factory and asks it to stop the scanner.
        /// </summary>
        private void StopBarcodeScanner()
        {
            LogService.Log(LogLevel.Debug, "StopBarcodeScanner");

            PaymentService paymentService = PaymentService.GetPaymentService(this);
            paymentService.StopBarcodeScanner();
        }

        /// <summary>
        /// Shared by the payment service scan event and the broadcast path; both feed the same page
        /// callback.
        /// </summary>
        public void HandleBarcodeScanned(string code, BarcodeType type)
        {
            LogService.Log(LogLevel.Debug, String.Format("WebView: HandleBarcodeScanned - code: {0}, type: {1}", code, type));

            // The barcode type is sent as its integer enum value, together with the scanned text.
            BarcodeScanResponse barcodeResponse = new BarcodeScanResponse()
            {
                ScanDataType = (int)type,
                ScanDataLabel = code
            };

            string javascriptEventObject = JsonConvert.SerializeObject(barcodeResponse);

            // Posted to the UI thread because the payment service event may be raised on another
            // thread.
            this.RunOnUiThread(() =>
            {
                centralView.WebView.EvaluateJavascript(
                    "javascript:window.SytaNiaWebPOS.onScannerData('###SYTANIA', " + javascriptEventObject + ")", null);
            });
        }

        /// <summary>
        /// Splits the asset path at its last slash. For "Font/RobotoMono-Medium.ttf" this gives the
        /// file "RobotoMono-Medium.ttf" in folder "Font"; a name with no slash is written directly
        /// into FilesDir.
        /// </summary>
        private string ExtractFont(string name)
        {
            string absolutePath = string.Empty;
            byte[] data = this.ReadAsset(name);
            if (data != null)
            {
                int lastIndex = name.LastIndexOf("/");
                string fileName = name;
                string folder = null;
                if (lastIndex != -1)
                {
                    fileName = name.Substring(lastIndex + 1, name.Length - (lastIndex + 1));
                    folder = name.Substring(0, lastIndex);
                }

                // The write reports an absolute path even when it fails, so the path is cleared
                // unless the return code is 0; an unreadable asset also gives "".
                if (this.WriteInInternalMemory(fileName, folder, data, out absolutePath) != 0)
                {
                    absolutePath = string.Empty;
                }
            }

            return absolutePath;
        }

        /// <summary>
        /// Returns 0 on success and -1 otherwise, including for a null name. FileOutputStream
        /// replaces any existing file with the same name.
        /// </summary>
        private int WriteInInternalMemory(String name, String folder, byte[] data, out String absolutePath)
        {
            absolutePath = string.Empty;
            Java.IO.FileOutputStream fileOutputStream = null;
            int returnCode = -1;

            if (name == null)
            {
                return returnCode;
            }

            Java.IO.File file = null;
            // With a folder, Context.GetDir gives a private app directory, creating it when
            // needed; Mkdirs only runs if it still does not exist.
            if (folder != null && !Android.Text.TextUtils.IsEmpty(folder))
            {
                Java.IO.File fileDir = this.GetDir(folder, FileCreationMode.Private);

                if (!fileDir.Exists())
                {
                    fileDir.Mkdirs();
                }

                file = new Java.IO.File(fileDir, name);
            }
            else
            {
                file = new Java.IO.File(this.FilesDir.AbsolutePath + Java.IO.File.Separator + name);
            }

            // The path is set before the write, so it is filled even when the write fails.
            absolutePath = file.AbsolutePath;

            // Open and write errors are swallowed and leave returnCode at -1; the stream is closed
            // in finally, and any error while closing is also ignored.
            try
            {
                fileOutputStream = new Java.IO.FileOutputStream(file);
                fileOutputStream.Write(data);
                fileOutputStream.Flush();
                returnCode = 0;
            }
            catch (Java.IO.FileNotFoundException)
            {
            }
            catch (Java.IO.IOException)
            {
            }
            finally
            {
                if (fileOutputStream != null)
                {
                    try
                    {
                        fileOutputStream.Close();
                    }
                    catch (Java.IO.IOException)
                    {
                    }
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Returns the whole asset as bytes, or null for a null name or for any exception, such as
        /// a missing asset.
        /// </summary>
        private byte[] ReadAsset(String name)
        {
            byte[] contents = null;

            if (name == null)
            {
                return null;
            }

            try
            {
                Stream stream = this.Assets.Open(name);

                if (stream != null)
                {
                    // The reader is used only for its underlying stream, which is copied byte for
                    // byte; disposing the reader also closes the asset stream.
                    using (var reader = new StreamReader(stream))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            reader.BaseStream.CopyTo(ms);
                            contents = ms.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return contents;
        }

        /// <summary>
        /// Exported methods are called by the web view on its own background thread, not the UI
        /// thread, so they may block and they post UI work through RunOnUiThread. The empty
        /// IValueCallback method receives no values in this code.
        /// </summary>
        private class MyJSInterface : Java.Lang.Object, IValueCallback
        {
            private static SemaphoreSlim printSemaphoreSlim = new SemaphoreSlim(1, 1);

            private readonly Android.Content.Context context;
            private readonly Android.Webkit.WebView webView;
            private LogService logService;
            private readonly Infrastructure.Devices.Printer.Base.Utils.PrinterUtils printerUtils;
            private readonly Services.PrinterService printerService;
            /// <summary>
            /// Each waiting call creates a new event before blocking, replacing the previous one,
            /// and the activity's OnNewIntent sets it after storing pisResponse.
            /// </summary>
            public System.Threading.ManualResetEvent pisResponseReceived;
            public TransactionResponse pisResponse;

            public MyJSInterface(Android.Content.Context context, Android.Webkit.WebView webView)
            {
                this.context = context;
                this.webView = webView;
                this.printerUtils = new Infrastructure.Devices.Printer.Base.Utils.PrinterUtils();
                this.printerService = new Services.PrinterService();
            }

            /// <summary>
            /// Used by the command-based Request. There are three outcomes: an immediate response
            /// is serialized; with no response from a PIS terminal the call blocks until
            /// OnNewIntent signals; with no response from any other provider it returns "".
            /// </summary>
            private string Purchase(EFTTransactionRequest eftTransactionRequest)
            {
                LogService.Log(LogLevel.Debug, String.Format("Purchase: {0}", eftTransactionRequest.AmountBreakdown));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse =
                    eftService.PurchaseSync(eftTransactionRequest.AmountBreakdown, eftTransactionRequest.ClientID);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        // WaitOne without a timeout returns only once Set is called, so this
                        // bridge thread stays blocked until a matching terminal intent arrives.
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(
                                new EFTTransactionResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(
                    new EFTTransactionResponse(transactionResponse));
            }

            /// <summary>
            /// Passes the tender type as an integer and the original EFT transaction id from the
            /// request; the no-response handling is the same as in Purchase.
            /// </summary>
            private string Void(EFTTransactionRequest eftTransactionRequest)
            {
                LogService.Log(LogLevel.Debug,
                    String.Format(@"Void - amountBreakdown: {0}, transactionId: {1}, tenderType: {2}",
                        eftTransactionRequest.AmountBreakdown, eftTransactionRequest.TransactionId,
                        eftTransactionRequest.TenderType));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse = eftService.VoidSync(eftTransactionRequest.AmountBreakdown,
                    (int)eftTransactionRequest.TenderType,
                    eftTransactionRequest.ClientID,
                    eftTransactionRequest.OriginalTransactionIds.EFTTransactionId);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(
                                new EFTTransactionResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(
                    new EFTTransactionResponse(transactionResponse));
            }

            /// <summary>
            /// Only the amount breakdown is passed to RefundSync; the no-response handling is the
            /// same as in Purchase.
            /// </summary>
            private string Refund(EFTTransactionRequest eftTransactionRequest)
            {
                LogService.Log(LogLevel.Debug,
                    String.Format(@"Refund - amountBreakdown: {0}", eftTransactionRequest.AmountBreakdown));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse =
                    eftService.RefundSync(eftTransactionRequest.AmountBreakdown);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(
                                new EFTTransactionResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(
                    new EFTTransactionResponse(transactionResponse));
            }

            /// <summary>
            /// Asks the service for the last transaction and handles a missing response the same
            /// way as Purchase.
            /// </summary>
            private string GetLastTransaction()
            {
                LogService.Log(LogLevel.Debug, "GetLastTransaction");

                PaymentService eftService = PaymentService.GetPaymentService(context);
                TransactionResponse transactionResponse = eftService.GetLastTransactionSync();

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(
                                new EFTTransactionResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(
                    new EFTTransactionResponse(transactionResponse));
            }

            /// <summary>
            /// Shows a fixed dialog; it is built on the UI thread because bridge calls arrive on a
            /// background thread.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public void ShowAlertDialog()
            {
                ((Activity)context).RunOnUiThread(() =>
                {
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this.context);
                    AlertDialog alert = dialog.Create();
                    alert.SetTitle("Title");
                    alert.SetMessage("Simple Alert");
                    alert.SetButton("Ok", (sender, e) => { });
                    alert.Show();
                });
            }

            [Export]
            [JavascriptInterface]
            public void OpenMPOS()
            {
                // Can run only if there is another app installed with package name equals to "lsretail.omni.pos.android"
                Intent intent = context.PackageManager.GetLaunchIntentForPackage("lsretail.omni.pos.android");
                if (intent != null)
                {
                    context.StartActivity(intent);
                }
            }

            [Export]
            [JavascriptInterface]
            public void ExitApp()
            {
                // A safe cast: when the context is not an AppCompatActivity, ctx is null and
                // nothing is finished.
                Activity ctx = context as AndroidX.AppCompat.App.AppCompatActivity;
                ctx?.Finish();
            }

            /// <summary>
            /// Passes an empty printer config. The async print runs on the UI thread, while this
            /// bridge thread polls every 100 ms until the result is set; the returned JSON holds
            /// only the success flag and message.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Print(string deviceId, string printBuffer, bool verbosePrintBuffer, string printJobId)
            {
                LogService.Log(LogLevel.Debug, "Print: " + printBuffer);

                Infrastructure.Devices.Printer.Base.PrintResult printResult = null;
                ((Activity)context).RunOnUiThread(async () =>
                {
                    printResult = await this.Print("", printBuffer);
                });

                while (printResult == null)
                {
                    Java.Lang.Thread.Sleep(100);
                }

                return JsonConvert.SerializeObject(new PrinterResponse(printResult.PrintSuccess, printResult.Message));
            }

            /// <summary>
            /// Same as the other overload, except that the page supplies the printer config.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Print(string deviceId, string printConfig, string printBuffer, bool verbosePrintBuffer, string printJobId)
            {
                LogService.Log(LogLevel.Debug, "Print: printConfig: " + printConfig + " printBuffer: " + printBuffer);

                Infrastructure.Devices.Printer.Base.PrintResult printResult = null;
                ((Activity)context).RunOnUiThread(async () =>
                {
                    printResult = await this.Print(printConfig, printBuffer);
                });

                while (printResult == null)
                {
                    Java.Lang.Thread.Sleep(100);
                }

                return JsonConvert.SerializeObject(new PrinterResponse(printResult.PrintSuccess, printResult.Message));
            }

            /// <summary>
            /// Each call initializes the scanner with the application context and limits it to the
            /// formats from GetSupportedBarcodeFormats.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string CameraBarcodeScanner()
            {
                // https://github.com/Redth/ZXing.Net.Mobile
                ZXing.Mobile.MobileBarcodeScanningOptions options = new ZXing.Mobile.MobileBarcodeScanningOptions();
                options.PossibleFormats = this.GetSupportedBarcodeFormats();
                ZXing.Mobile.MobileBarcodeScanner.Initialize((Application)context.ApplicationContext);
                ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();

                // .Result blocks the bridge thread until the scan screen closes; a cancelled scan
                // or an empty text returns "".
                ZXing.Result result = scanner.Scan(options).Result;

                if (result != null && !String.IsNullOrEmpty(result.Text))
                {
                    BarcodeType barcodeType = this.BarcodeFormatToBarcodeType(result.BarcodeFormat);
                    LogService.Log(LogLevel.Debug, String.Format("WebView: HandleBarcodeScanned - code: {0}, type: {1}", result.Text, barcodeType));

                    BarcodeScanResponse barcodeResponse = new BarcodeScanResponse()
                    {
                        ScanDataType = (int)barcodeType,
                        ScanDataLabel = result.Text
                    };

                    return JsonConvert.SerializeObject(barcodeResponse);
                }

                return "";
            }

            [Export]
            [JavascriptInterface]
            public string cameraBarcodeScanner()
            {
                return this.CameraBarcodeScanner();
            }

            [Export]
            [JavascriptInterface]
            public string Request(string command, string request)
            {
                LogService.Log(LogLevel.Debug, "Request: command: " + command);

                // The request JSON is parsed for every command, even those that do not use it,
                // such as StartSession.
                EFTTransactionRequest eftTransactionRequest = JsonConvert.DeserializeObject<EFTTransactionRequest>(request);

                switch (command)
                {
                    case "Purchase":
                        return this.Purchase(eftTransactionRequest);
                    case "Void":
                        return this.Void(eftTransactionRequest);
                    case "Refund":
                        return this.Refund(eftTransactionRequest);
                    case "GetLastTransaction":
                        return this.GetLastTransaction();
                    // Session commands are answered here with Success and an Open session, without
                    // calling the payment service; the response echoes the command name.
                    case "StartSession":
                    case "FinishSession":
                        EFTTransactionResponse sessionResponse = new EFTTransactionResponse
                        { AuthorizationStatus = AuthorizationStatus.Success};
                        sessionResponse.Command = command;
                        sessionResponse.SessionResponse = SessionResponse.Open;
                        return JsonConvert.SerializeObject(sessionResponse);
                    // Unknown commands get a Failure response with a message instead of an
                    // exception.
                    default:
                        EFTTransactionResponse eftTransactionResponseFail =
                            new EFTTransactionResponse
                            { AuthorizationStatus = AuthorizationStatus.Failure };
                        eftTransactionResponseFail.Message = "Request type not supported";
                        return JsonConvert.SerializeObject(eftTransactionResponseFail);
                }
            }

            /// <summary>
            /// Here the transaction type comes from the request JSON rather than a command string.
            /// The amount breakdown is serialized back to JSON for the public methods, and
            /// transactionId is passed as the client id and, for Void and Refund, also as the
            /// transaction id; other request types fail.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Request(string deviceID, string request, string transactionId, string customData)
            {
                EFTRequest eftRequest = JsonConvert.DeserializeObject<EFTRequest>(request);

                switch (eftRequest.RequestType)
                {
                    case RequestType.Purchase:
                        return this.Purchase(deviceID,
                            JsonConvert.SerializeObject(eftRequest.AmountBreakdown), transactionId, eftRequest.CustomData);
                    case RequestType.Void:
                        return this.Void(deviceID,
                            JsonConvert.SerializeObject(eftRequest.AmountBreakdown),
                            (int)eftRequest.TenderType,
                            transactionId,
                            transactionId, 
                            eftRequest.CustomData);
                    case RequestType.Refund:
                        return this.Refund(deviceID,
                            JsonConvert.SerializeObject(eftRequest.AmountBreakdown), 
                            (int)eftRequest.TenderType,
                            transactionId,
                            transactionId,
                            eftRequest.CustomData);
                    default:
                        EFTResponse eftResponseFail =
                            new EFTResponse { AuthorizationStatus = AuthorizationStatus.Failure };
                        eftResponseFail.Message = "Request type not supported";
                        return JsonConvert.SerializeObject(eftResponseFail);
                }
            }

            /// <summary>
            /// Unlike the private overload, the response is built with the service's
            /// ConvertResponse, so the two request paths return different JSON shapes; deviceID and
            /// customData are not used.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Purchase(string deviceID, string amountBreakdownJson, string clientId, string customData)
            {
                LogService.Log(LogLevel.Debug, String.Format("Purchase: {0}", amountBreakdownJson));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse =
                    eftService.PurchaseSync(amountBreakdownJson, clientId);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            // Converts the response that OnNewIntent stored while this thread was
                            // waiting.
                            return JsonConvert.SerializeObject(eftService.ConvertResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(eftService.ConvertResponse(transactionResponse));
            }

            /// <summary>
            /// Passes the amount, tender type, client id and transaction id to VoidSync; the
            /// missing-response handling is the same as in Purchase.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Void(string deviceID, string amountBreakdownJson, int tenderType, string clientId, string transactionId, string customData)
            {
                LogService.Log(LogLevel.Debug,
                    String.Format(@"Void - amountBreakdown: {0}, transactionId: {1}, tenderType: {2}", amountBreakdownJson, transactionId, tenderType));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse =
                    eftService.VoidSync(amountBreakdownJson, tenderType, clientId, transactionId);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(eftService.ConvertResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(eftService.ConvertResponse(transactionResponse));
            }

            /// <summary>
            /// Only amountBreakdownJson reaches RefundSync; the transaction id is only logged.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string Refund(string deviceID, string amountBreakdownJson, int tenderType, string clientId, string transactionId, string customData)
            {
                LogService.Log(LogLevel.Debug,
                    String.Format(@"Refund - amountBreakdown: {0}, transactionId: {1}", amountBreakdownJson, transactionId));

                PaymentService eftService = PaymentService.GetPaymentService(context);

                TransactionResponse transactionResponse =
                    eftService.RefundSync(amountBreakdownJson);

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(eftService.ConvertResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(eftService.ConvertResponse(transactionResponse));
            }

            /// <summary>
            /// deviceID is accepted for the page's call signature but is not used.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public string GetLastTransaction(string deviceID)
            {
                LogService.Log(LogLevel.Debug, "GetLastTransaction");

                PaymentService eftService = PaymentService.GetPaymentService(context);
                TransactionResponse transactionResponse = eftService.GetLastTransactionSync();

                if (transactionResponse == null)
                {
                    if (eftService.IsPIS())
                    {
                        this.pisResponseReceived = new System.Threading.ManualResetEvent(false);
                        // Wait for result from Vanstone terminal
                        if (this.pisResponseReceived.WaitOne())
                        {
                            return JsonConvert.SerializeObject(eftService.ConvertResponse(this.pisResponse));
                        }
                    }
                    else
                    {
                        return "";
                    }
                }

                return JsonConvert.SerializeObject(eftService.ConvertResponse(transactionResponse));
            }

            /// <summary>
            /// Asks the service to cancel the current operation; it does not set
            /// pisResponseReceived.
            /// </summary>
            [Export]
            [JavascriptInterface]
            public void Cancel()
            {
                LogService.Log(LogLevel.Debug, "Cancel");

                PaymentService eftService = PaymentService.GetPaymentService(context);
                eftService.CancelSync();
            }

            /// <summary>
            /// Required by IValueCallback; values passed to it are ignored.
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object result)
            {

            }

            /// <summary>
            /// All_1D is added alongside the individual formats, so other one-dimensional formats
            /// are also accepted.
            /// </summary>
            private List<ZXing.BarcodeFormat> GetSupportedBarcodeFormats()
            {
                List<ZXing.BarcodeFormat> supportedBarcodeFormats = new List<ZXing.BarcodeFormat>();
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.EAN_8);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.EAN_13);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.CODE_39);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.CODE_93);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.CODE_128);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.QR_CODE);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.DATA_MATRIX);
                supportedBarcodeFormats.Add(ZXing.BarcodeFormat.All_1D);
                return supportedBarcodeFormats;
            }

            /// <summary>
            /// Only QR_CODE maps to QRCode; every other format, including DATA_MATRIX and CODE_128,
            /// is reported as EAN13.
            /// </summary>
            private BarcodeType BarcodeFormatToBarcodeType(ZXing.BarcodeFormat barcodeFormat)
            {
                if (barcodeFormat == ZXing.BarcodeFormat.QR_CODE)
                {
                    return BarcodeType.QRCode;
                }
                else
                {
                    return BarcodeType.EAN13;
                }
            }

            /// <summary>
            /// The printer service takes the buffer before the config, which is the reverse of this
            /// method's parameter order.
            /// </summary>
            private async Task<Infrastructure.Devices.Printer.Base.PrintResult> Print(string printerConfig, string printBufferJson)
            {
                return await this.printerService.Print(this.context, printBufferJson, printerConfig);
            }
        }
    }
}

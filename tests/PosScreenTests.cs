// The POS screen: WebViewActivity started from the launcher, and the page's calls through its "SytaNia" bridge.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Webkit;
using AndroidHost;
using Infrastructure.Devices.Printer.Base;
using LSPay.Domain.ExternalAccessoryManagement;
using LSPay.Droid;
using LSRetail.Omni.GUIExtensions.Android.Widget.Central;
using Newtonsoft.Json.Linq;
using SytaNia.Utils;
using Xunit;

namespace SytaNia.Tests
{
    /// <summary>
    /// Each test starts WebViewActivity through Host.Start and calls the page bridge's methods by
    /// name with Host.Call, which answers with a string that Call parses as JSON.
    /// </summary>
    public class PosScreenTests : HostTest
    {
        /// <summary>
        /// Two print buffers, with buffer 1 holding two lines by LineNo and buffer 2 one copy line;
        /// the print tests check that buffer 1 prints before buffer 2.
        /// </summary>
        private const string TwoReceipts = "[{\"BufferIndex\":1,\"LineNo\":1,\"Text\":\"Coffee 2.50\"},"
            + "{\"BufferIndex\":1,\"LineNo\":2,\"Text\":\"TOTAL 2.50\",\"FontSize\":2},{\"BufferIndex\":2,\"LineNo\":1,\"Text\":\"Copy\"}]";
        private const string Amount = "{\"TotalAmount\":12.5,\"CurrencyCode\":\"EUR\"}";

        private static Android.Content.Context App => Application.Context;
        private static CentralView Central => Host.Top.FindViewById<CentralView>(Resource.Id.WebView);
        /// <summary>
        /// Scripts the app has run in the page; callbacks such as onEFTData and onScannerData are
        /// found here.
        /// </summary>
        private static List<string> Page => Central.WebView.Scripts;

        /// <summary>
        /// The provider is set on the PaymentService before the activity starts, so start-up
        /// connects that terminal.
        /// </summary>
        private static void StartWith(ExternalAccessoryType provider)
        {
            PaymentService.GetPaymentService().SetPaymentServiceProvider(provider);
            Host.Start();
        }

        private static JObject Call(string method, params string[] args) => JObject.Parse(Host.Call(method, args));

        [Fact]
        public void StartLoadsTheSavedUrlWithBridgeAndLogin()
        {
            // Saved URL and login, plus SettingsOpened and an existing cookie, so the clearing
            // done at start-up can be seen.
            PreferenceUtils.SetString(App, "NavPOSUrl", "https://pos.test/tablet.aspx");
            PreferenceUtils.SetString(App, "User", "anna");
            PreferenceUtils.SetString(App, "Password", "secret");
            PreferenceUtils.SetBool(App, "SettingsOpened", true);
            CookieManager.Instance.SetCookie("https://pos.test", "session=1");
            Host.Start();

            Assert.Equal("https://pos.test/tablet.aspx", Central.WebView.Url);
            // Start-up removes the site's cookies and sets SettingsOpened back to false.
            Assert.Null(CookieManager.Instance.GetCookie("https://pos.test"));
            Assert.False(PreferenceUtils.GetBool(App, "SettingsOpened", true));
            var login = new HttpAuthHandler();
            // The WebView client answers the site's HTTP authentication with the saved user and
            // password.
            Central.WebView.Client.OnReceivedHttpAuthRequest(Central.WebView, login, "pos.test", "POS");
            Assert.Equal(("anna", "secret"), (login.User, login.Password));
            // ShowAlertDialog opens a dialog with a fixed message.
            Host.Call("ShowAlertDialog");
            Assert.Equal("Simple Alert", Host.TopDialog.Message);
        }

        [Theory]
        [InlineData(false, "", "", "http://bc.test:7048/Bc130/tablet.aspx?page=99008880")]
        [InlineData(true, "CRONUS A/S", "t1", "https://bc.test:7048/Bc130/tablet.aspx?page=99008880&company=CRONUS%20A%2FS&tenant=t1")]
        public void StartBuildsTheSimplifiedUrl(bool ssl, string company, string tenant, string url)
        {
            // With SimplifiedUrlBool set, the URL is built from host and port, with https only
            // when UsesSSL is set; non-empty company and tenant are appended URL-encoded, so a
            // space becomes %20 and a slash %2F.
            PreferenceUtils.SetBool(App, "SimplifiedUrlBool", true);
            PreferenceUtils.SetBool(App, "UsesSSL", ssl);
            PreferenceUtils.SetString(App, "ComputerName", "bc.test");
            PreferenceUtils.SetString(App, "Port", "7048");
            PreferenceUtils.SetString(App, "Company", company);
            PreferenceUtils.SetString(App, "Tenanat", tenant);
            Host.Start();
            Assert.Equal(url, Central.WebView.Url);
        }

        [Fact]
        public void StartConnectsThePaymentTerminalThenShowsThePage()
        {
            StartWith(ExternalAccessoryType.SIMULATED);
            // By the time Host.Start returns, the terminal is connected, the progress bar is gone
            // and the page is shown.
            Assert.Equal(ConnectionStatus.Connected, AppData.PaymentService.PedConnectionStatus);
            Assert.Equal(ViewStates.Gone, Host.Top.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressBar).Visibility);
            Assert.Equal(ViewStates.Visible, Central.Visibility);

            // Back from the settings the POS screen reloads, connected again.
            var before = Host.Top;
            // Returning from the settings gives a new WebViewActivity as the only activity,
            // connected again.
            Host.Start("SettingsActivity");
            Host.Back();
            Assert.NotSame(before, Assert.Single(Host.Activities));
            Assert.Equal(ConnectionStatus.Connected, AppData.PaymentService?.PedConnectionStatus);
            SimulatedTerminal.HoldBarcode("4006381333931", BarcodeType.EAN13);
            // VolumeUp starts the terminal scanner, which reads the held code and hands it to the
            // page.
            Host.Key(Keycode.VolumeUp);
            Assert.True(Host.WaitFor(() => Page.Any(s => s.Contains("onScannerData"))));
            // The two backs leave the app, and nothing along the way may have crashed.
            Host.Back();
            Host.Back();
            Assert.Empty(Host.Crashes);
        }

        [Theory]
        [InlineData(PrinterTypes.BixAndroid2035Bt, "SPP-R200", false)]
        [InlineData(PrinterTypes.ZQ110, "XXZN15", false)]
        [InlineData(PrinterTypes.LinkOS, "XXRAJ", true)]
        [InlineData(PrinterTypes.EpsonEposInternet, "TM-T88V", false)]
        [InlineData(PrinterTypes.PEDPrinter, "SIMULATED", true)]
        public void PrintPrintsBothReceiptsOnTheSelectedPrinter(PrinterTypes printer, string device, bool withConfig)
        {
            // The network printer is reached at the saved IP address, the PED printer through the
            // SIMULATED terminal, and the rest as Bluetooth devices paired at the saved address.
            PreferenceUtils.SetInt(App, "SelectedPrinter", (int)printer);
            PreferenceUtils.SetString(App, "PrinterBluetoothAddress", "00:01:90:AA:00:01");
            PreferenceUtils.SetString(App, "PrinterIpAddress", "127.0.0.1");
            if (printer == PrinterTypes.EpsonEposInternet) Devices.AddNetworkDevice(device, "127.0.0.1");
            else if (printer != PrinterTypes.PEDPrinter) Devices.Pair(device, "00:01:90:AA:00:01");
            StartWith(printer == PrinterTypes.PEDPrinter ? ExternalAccessoryType.SIMULATED : ExternalAccessoryType.NotSpecified);

            // Types marked withConfig get the font configuration JSON as an extra argument before
            // the receipts, so Print is called with five arguments instead of four.
            var answer = withConfig
                ? Call("Print", "dev", "{\"PrinterNormal\":\"E:A.TTF;20;20\",\"PrinterBold\":\"E:B.TTF;20;20\",\"PrinterHigh\":\"E:A.TTF;40;40\"}", TwoReceipts, "false", "job1")
                : Call("Print", "dev", TwoReceipts, "false", "job1");

            // The res text is the assertion message, so a failed print shows its reason.
            Assert.True((bool)answer["success"], (string)answer["res"]);
            // Paper can still be filling after the answer, so the test waits for buffer 2's Copy
            // line.
            Host.WaitFor(() => Devices.Paper(device).Any(l => l.Contains("Copy")));
            var paper = Devices.Paper(device);
            Assert.True(paper.FindIndex(l => l.Contains("Coffee 2.50")) < paper.FindIndex(l => l.Contains("TOTAL 2.50")));
            Assert.True(paper.FindIndex(l => l.Contains("TOTAL 2.50")) < paper.FindIndex(l => l.Contains("Copy")));
        }

        [Fact]
        public void PrintOnScreenShowsTheReceiptsInADialog()
        {
            Host.Start();
            Assert.True((bool)Call("Print", "dev", TwoReceipts, "false", "job1")["success"]);
            // With no SelectedPrinter saved, the receipts show in a dialog: each line ends with a
            // newline and each buffer adds two more.
            Assert.Equal("Coffee 2.50\nTOTAL 2.50\n\n\nCopy\n\n\n", Host.TopDialog.Message);
        }

        [Fact]
        public void PrintRefusesAnEmptyBarcodeAndAPrinterThatIsNotPaired()
        {
            PreferenceUtils.SetInt(App, "SelectedPrinter", (int)PrinterTypes.BixAndroid2035Bt);
            PreferenceUtils.SetString(App, "PrinterBluetoothAddress", "00:01:90:AA:00:01");
            Host.Start();
            // Nothing is paired at the saved address yet, so the print fails at connecting.
            Assert.Equal("Could not connect to printer.", (string)Call("Print", "dev", TwoReceipts, "false", "job1")["res"]);

            var printer = Devices.Pair("SPP-R200", "00:01:90:AA:00:01");
            // Buffer 1 is a LineType 1 line with empty text: the answer reports Invalid barcode,
            // yet buffer 2 still printed, as the paper's first entry shows.
            var answer = Call("Print", "dev", "[{\"BufferIndex\":1,\"LineType\":1,\"Text\":\"\"},{\"BufferIndex\":2,\"LineNo\":1,\"Text\":\"Copy\"}]", "false", "job2");
            Assert.Equal((false, "Invalid barcode"), ((bool)answer["success"], (string)answer["res"]));
            Assert.Equal("TEXT Copy", printer.Paper.First());
        }

        [Fact]
        public void RequestCommandsRunOnTheTerminal()
        {
            StartWith(ExternalAccessoryType.SIMULATED);
            // Request takes a command name and its JSON; enums come back as integers, and the
            // TransactionId echoes the ClientID sent.
            var purchase = Call("Request", "Purchase", "{\"ClientID\":\"c1\",\"AmountBreakdown\":" + Amount + "}");
            Assert.Equal((0, 12.5m, "c1"), ((int)purchase["AuthorizationStatus"], (decimal)purchase["AmountBreakdown"]["TotalAmount"], (string)purchase["IDs"]["TransactionId"]));
            // Progress messages reach the page as onEFTData calls during the purchase.
            Assert.Contains(Page, s => s.Contains("onEFTData('###SYTANIA', \"Present card\")"));
            var eftId = (string)purchase["IDs"]["EFTTransactionId"];
            Assert.Equal(eftId, (string)Call("Request", "GetLastTransaction", "{}")["IDs"]["EFTTransactionId"]);

            Page.Clear();
            var voided = Call("Request", "Void", "{\"AmountBreakdown\":" + Amount + ",\"OriginalTransactionIds\":{\"EFTTransactionId\":\"" + eftId + "\"}}");
            Assert.Equal((0, 3), ((int)voided["AuthorizationStatus"], (int)voided["TransactionType"]));
            // Splitting each script on double quotes and taking part 1 gives the quoted progress
            // message, for example Processing from a call ending in "Processing").
            Assert.Equal(new[] { "Present card", "Processing", "APPROVED" }, Page.Where(s => s.Contains("onEFTData")).Select(s => s.Split('"')[1]));
            var refund = Call("Request", "Refund", "{\"AmountBreakdown\":" + Amount + "}");
            Assert.Equal(2, (int)refund["TransactionType"]);
            Assert.NotEqual((string)refund["IDs"]["TransactionId"], (string)Call("Request", "Refund", "{\"AmountBreakdown\":" + Amount + "}")["IDs"]["TransactionId"]);
            var session = Call("Request", "StartSession", "{}");
            Assert.Equal(("StartSession", 0, 0), ((string)session["Command"], (int)session["AuthorizationStatus"], (int)session["SessionResponse"]));
            // Print is not a Request command, so it is answered with status 1 and a not-supported
            // message.
            var unknown = Call("Request", "Print", "{}");
            Assert.Equal((1, "Request type not supported"), ((int)unknown["AuthorizationStatus"], (string)unknown["Message"]));
        }

        [Fact]
        public void RequestTypesFromTheDeviceRequestRunOnTheTerminal()
        {
            StartWith(ExternalAccessoryType.SIMULATED);
            // This overload takes the request JSON, a client id and one more argument; RequestType
            // 1 is answered with that client id as ClientId.
            var purchase = Call("Request", "dev", "{\"RequestType\":1,\"AmountBreakdown\":" + Amount + "}", "t1", "");
            Assert.Equal((0, "t1"), ((int)purchase["AuthorizationStatus"], (string)purchase["ClientId"]));
            // RequestType 3 with the id no-such-id fails with status 1, RequestType 2 succeeds,
            // and RequestType 4 is not supported.
            Assert.Equal(1, (int)Call("Request", "dev", "{\"RequestType\":3,\"AmountBreakdown\":" + Amount + "}", "no-such-id", "")["AuthorizationStatus"]);
            Assert.Equal(0, (int)Call("Request", "dev", "{\"RequestType\":2,\"AmountBreakdown\":" + Amount + "}", "t2", "")["AuthorizationStatus"]);
            Assert.Equal("Request type not supported", (string)Call("Request", "dev", "{\"RequestType\":4}", "t3", "")["Message"]);
        }

        [Fact]
        public void DirectPaymentCallsRunOnTheTerminal()
        {
            StartWith(ExternalAccessoryType.SIMULATED);
            // The direct calls answer in ConvertResponse's shape: TransactionId is the terminal's
            // id and ClientId is the one passed in.
            var purchase = Call("Purchase", "dev", Amount, "c1", "");
            var eftId = (string)purchase["TransactionId"];
            Assert.Equal((0, "c1", 12.5m), ((int)purchase["AuthorizationStatus"], (string)purchase["ClientId"], (decimal)purchase["AmountBreakdown"]["TotalAmount"]));
            Assert.Equal(eftId, (string)Call("GetLastTransaction", "dev")["TransactionId"]);
            Assert.Equal(0, (int)Call("Void", "dev", Amount, "1", "c2", eftId, "")["AuthorizationStatus"]);
            Assert.Equal(0, (int)Call("Refund", "dev", Amount, "1", "c3", "x", "")["AuthorizationStatus"]);
            Host.Call("Cancel");
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void PurchaseOnThePaymentAppWaitsForItsAnswer()
        {
            Host.InstalledApps.Add(PaxTerminal.Package);
            StartWith(ExternalAccessoryType.PAX);
            // CallAsync returns a task for the bridge call; it stays incomplete while the payment
            // app holds the purchase, whose intent is the only one sent.
            var call = Host.CallAsync("Purchase", "dev", Amount, "c1", "");
            Assert.True(Host.WaitFor(() => Host.SentIntents.Count == 1));
            Assert.False(call.IsCompleted);

            // Delivering the approved answer completes the call with the purchase response, and
            // the POS screen is back on top.
            Host.Deliver(PaxApp.Answer(Host.SentIntents[0].Intent, true));
            var answer = JObject.Parse(call.Result);
            Assert.Equal((0, "c1", 12.5m), ((int)answer["AuthorizationStatus"], (string)answer["ClientId"], (decimal)answer["AmountBreakdown"]["TotalAmount"]));
            Assert.IsType<Activities.WebViewActivity>(Host.Top);
        }

        [Fact]
        public void ScannedBarcodesReachThePage()
        {
            StartWith(ExternalAccessoryType.SIMULATED);
            // A scanner broadcast carries the data string and a QR label type; it reaches the page
            // as ScanDataType 1, before the terminal scan below.
            Host.Broadcast("LSRetail.Moto.TC55", new Dictionary<string, string>
            {
                { "com.motorolasolutions.emdk.datawedge.data_string", "https://pos.test/q" },
                { "com.motorolasolutions.emdk.datawedge.label_type", "LABEL-TYPE-QRCODE" }
            });
            SimulatedTerminal.HoldBarcode("4006381333931", BarcodeType.EAN13);
            Host.Key(Keycode.VolumeUp);
            // The test waits for both scans: the broadcast first, then the terminal's EAN13 code
            // as ScanDataType 0.
            Assert.True(Host.WaitFor(() => Page.Count(s => s.Contains("onScannerData")) == 2));
            Assert.Contains("onScannerData('###SYTANIA', {\"ScanDataType\":1,\"ScanDataLabel\":\"https://pos.test/q\"})", Page.First(s => s.Contains("onScannerData")));
            Assert.Contains("{\"ScanDataType\":0,\"ScanDataLabel\":\"4006381333931\"}", Page.Last(s => s.Contains("onScannerData")));
        }

        [Fact]
        public void CameraScannerAnswersTheHeldCodeOrNothing()
        {
            Host.Start();
            // With nothing in front of the camera the answer is an empty string; the method name
            // is accepted with a lower or an upper first letter.
            Assert.Equal("", Host.Call("cameraBarcodeScanner"));
            ZXing.Mobile.MobileBarcodeScanner.InFrontOfCamera = new ZXing.Result("https://pos.test", null, null, ZXing.BarcodeFormat.QR_CODE);
            Assert.Equal("{\"ScanDataType\":1,\"ScanDataLabel\":\"https://pos.test\"}", Host.Call("CameraBarcodeScanner"));
        }

        [Fact]
        public void OpenMposStartsOnlyAnInstalledAppAndExitFinishes()
        {
            Host.Start();
            Host.Call("OpenMPOS");
            // OpenMPOS sends nothing while the app it opens is not installed.
            Assert.Empty(Host.SentIntents);
            Host.InstalledApps.Add("lsretail.omni.pos.android");
            Host.Call("OpenMPOS");
            Assert.Equal("lsretail.omni.pos.android", Host.SentIntents.Single().Intent.Package);
            Host.Call("ExitApp");
            Assert.Null(Host.Top);
        }

        [Fact]
        public void BackTwiceLeaves()
        {
            Host.Start();
            // The first back only shows a toast and keeps the screen; the second one leaves.
            Host.Back();
            Assert.Equal(new[] { "Press back again to exit" }, Host.Toasts);
            Assert.NotNull(Host.Top);
            Host.Back();
            Assert.Null(Host.Top);
        }
    }
}

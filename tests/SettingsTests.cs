// The settings screens, driven from the Settings launcher entry as the user does: general settings, the payment
// terminal and printer, and the menu (error log, export, import).
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using AndroidHost;
using Infrastructure.Devices.Printer.Base;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;
using Microsoft.Data.Sqlite;
using SytaNia.Activities.ErrorLog;
using SytaNia.Utils;
using Xunit;
using SettingType = LSPay.Domain.ExternalAccessoryManagement.SettingType;

namespace SytaNia.Tests
{
    /// <summary>
    /// Each test drives SettingsActivity through Host the way a user would. It then checks saved
    /// preferences, the payment provider's settings, the text dump from Host.Screen(), dialogs,
    /// toasts or sent intents.
    /// </summary>
    public class SettingsTests : HostTest
    {
        /// <summary>
        /// Import must end with at least these three granted. The export test grants them
        /// beforehand so it is not stopped by a permission request.
        /// </summary>
        private static readonly string[] StoragePermissions =
            { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };

        // Everything the payment device part of the screen can show besides the device spinner.
        private static readonly string[] ProviderViews =
        {
            "ipAddress", "mainPort", "secondaryPort", "timeout", "useEncryption", "merchantId", "terminalId", "receiptLineWidth",
            "userFieldOnReceipt", "softwareVersion", "softwareName", "softwareManufacturer", "serialNumber", "password", "hostAddress",
            "environment", "apiKey", "saleId", "connection", "keyIdentifier", "version", "register", "unregister", "testConnection"
        };

        private static PaymentService Payments => PaymentService.GetPaymentService();

        private static Context Context => Application.Context;
        /// <summary>
        /// A key that was never written comes back as null, which lets the network address test
        /// show that a refused value was not saved.
        /// </summary>
        private static string Pref(string key) => PreferenceUtils.GetString(Context, key, null);
        /// <summary>
        /// Unset integers read as -1.
        /// </summary>
        private static int Int(string key) => PreferenceUtils.GetInt(Context, key, -1);
        /// <summary>
        /// Single throws unless exactly one provider setting has the key, so a missing setting
        /// fails the test rather than reading as null.
        /// </summary>
        private static object Setting(SettingType key) => Payments.GetPaymentProviderSettings().Single(s => s.Key == key).Value;
        /// <summary>
        /// Import looks in this folder first, and its no-file dialog names this path.
        /// </summary>
        private static string LSRetailFolder => Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "LSRetail");

        /// <summary>
        /// The App settings tab is already the selected one after start, so the default click
        /// leaves the first tab in place. Tests of the payment and printer part pass "Embedded
        /// payment".
        /// </summary>
        private static Activity Open(string tab = "App settings")
        {
            var settings = Host.Start("SettingsActivity");
            Host.Click(tab);
            return settings;
        }

        private static void Shows(params string[] texts)
        {
            // Screen() is read once, and every text must occur in that same snapshot.
            var screen = Host.Screen();
            foreach (var text in texts) Assert.Contains(text, screen);
        }

        /// <summary>
        /// Also used with an id such as "#input_pos_url" to check that a whole view is gone from
        /// the screen.
        /// </summary>
        private static void Hides(string text) => Assert.DoesNotContain(text, Host.Screen());

        // Waits for a dialog the app shows after work in the background, then presses its button.
        private static void Dialog(string message, string button = "OK")
        {
            // The screen prefixes dialog text with "dialog: ". WaitFor keeps checking because the
            // dialog appears only after background work, and on timeout the screen dump becomes
            // the failure message.
            Assert.True(Host.WaitFor(() => Host.Screen().Contains("dialog: " + message)), Host.Screen());
            Host.Answer(button);
        }

        private static string[] ShownProviderViews()
        {
            var screen = Host.Screen();
            // The trailing space stops an id from matching a longer one, so "#ipAddress " does not
            // match "#ipAddressLayout". The result keeps ProviderViews order, which is why the
            // expected arrays list ids in that order.
            return ProviderViews.Where(id => screen.Contains("#" + id + " ")).ToArray();
        }

        private static string Write(string folder, string name, string text)
        {
            // CreateDirectory does nothing if the folder already exists. The returned full path is
            // what the chooser reply wraps in a content URI.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), text);
            return Path.Combine(folder, name);
        }

        private static bool HasLogTable()
        {
            // Pooling=False closes the database file when the connection is disposed, instead of
            // keeping it in the pool, so the test does not hold it open for the app.
            using (var db = new SqliteConnection("Data Source=" + SqliteHelper.DatabaseFilePath + ";Pooling=False"))
            {
                db.Open();
                var command = db.CreateCommand();
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'LOGTABLE'";
                // SQLite returns COUNT(*) as a long. Exactly one table named LOGTABLE means
                // opening the settings screen created the log table.
                return (long)command.ExecuteScalar() == 1;
            }
        }

        // Start

        [Fact]
        public void StartShowsTwoTabsAndBackSavesTheLoginAndFinishes()
        {
            // Starting the screen alone sets SettingsOpened and creates the log table. The tab row
            // marks the selected tab with brackets.
            Host.Start("SettingsActivity");
            Assert.True(PreferenceUtils.GetBool(Context, "SettingsOpened", false));
            Assert.True(HasLogTable());
            Shows("#tabsSettings tabs: [App settings] Embedded payment");
            // Back writes the login fields to preferences even though nothing was typed, so the
            // values the fields showed are saved, and it finishes the activity, leaving none open.
            Host.Back();
            Assert.Equal(("https://posserver.example/pos/tablet.aspx", "posuser1", "YOUR_PASSWORD"), (Pref("NavPOSUrl"), Pref("User"), Pref("Password")));
            Assert.Empty(Host.Activities);
        }

        // General settings

        [Fact]
        public void GeneralShowsTheVersionFromTheManifestAndTheLoginFromPreferences()
        {
            PreferenceUtils.SetString(Context, "NavPOSUrl", "https://pos.example/a");
            PreferenceUtils.SetString(Context, "User", "anna");
            PreferenceUtils.SetString(Context, "Password", "pw");
            Host.Start("SettingsActivity");
            // Values saved before the start appear in the fields, and the version and build text
            // come from Host.Manifest.
            Shows($"Version {Host.Manifest.VersionName}\nBuild {Host.Manifest.VersionCode}", "[POS URL: https://pos.example/a]", "[Username: anna]", "[Password: pw]");
        }

        [Fact]
        public void TypedUrlUserAndPasswordAreSaved()
        {
            Host.Start("SettingsActivity");
            // Each typed field is saved as it changes, with no Back or save step before the
            // preferences are read.
            Host.Type("input_pos_url", "https://pos.example/b");
            Host.Type("input_settings_username", "bob");
            Host.Type("input_settings_password", "secret");
            Assert.Equal(("https://pos.example/b", "bob", "secret"), (Pref("NavPOSUrl"), Pref("User"), Pref("Password")));
        }

        [Fact]
        public void SimplifiedUrlShowsItsFieldsAndTheUrlBuiltFromThem()
        {
            Host.Start("SettingsActivity");
            Host.Click("Simplified URL");
            // The simplified view starts with a computer name and a built URL already shown, and
            // it hides the single URL field.
            Shows("#input_computer_name [Computer name: posserver.example]", "#simplifiedUrlText http://posserver.example:8080/Bc130/tablet.aspx?page=99008880");
            Hides("#input_pos_url");
            Host.Type("input_computer_name", "srv");
            Host.Type("input_port", "");
            Host.Type("input_web_service", "BC");
            Host.Type("input_page", "7");
            Host.Type("input_company", "My Co");
            Host.Type("input_tenant", "t1");
            // With the port emptied, no port follows the computer name. The web service becomes
            // the path, the page becomes the page parameter, and company and tenant are added as
            // parameters, with the space in My Co encoded as %20.
            Shows("#simplifiedUrlText http://srv/BC/tablet.aspx?page=7&company=My%20Co&tenant=t1");
            // The HTTPS option changes only the scheme, and both SimplifiedUrlBool and UsesSSL end
            // up saved as true.
            Host.Click("radioButtonHttps");
            Shows("#simplifiedUrlText https://srv/BC/tablet.aspx?page=7&company=My%20Co&tenant=t1");
            Assert.True(PreferenceUtils.GetBool(Context, "SimplifiedUrlBool", false) && PreferenceUtils.GetBool(Context, "UsesSSL", false));
        }

        [Fact]
        public void EmptiedComputerNameOrWebServiceShowsItsError()
        {
            Host.Start("SettingsActivity");
            Host.Click("Simplified URL");
            // Each emptied required field shows its own error under it, and typing a computer name
            // again clears that field's error.
            Host.Type("input_computer_name", "");
            Host.Type("input_web_service", "");
            Shows("#input_computer_name_text ! Enter a computer name.", "#input_web_service_text ! Enter a web service.");
            Host.Type("input_computer_name", "srv");
            Hides("Enter a computer name.");
        }

        [Fact]
        public void CopyPutsTheUrlOnTheClipboard()
        {
            Host.Start("SettingsActivity");
            Host.Click("Simplified URL");
            // The copy button puts the URL shown in simplifiedUrlText on the clipboard and shows
            // exactly one toast.
            Host.Click("simplifiedUrlCopyButton");
            Assert.Equal("http://posserver.example:8080/Bc130/tablet.aspx?page=99008880", Host.Clipboard);
            Assert.Equal(new[] { "Copied to clipboard" }, Host.Toasts);
        }

        [Fact]
        public void ChosenLogLevelIsSaved()
        {
            Host.Start("SettingsActivity");
            // The level is chosen by its text and saved as the LogLevel enum's int under
            // LogLevelLog.
            Host.Select("SpinnerLogLevel", "Error");
            Assert.Equal((int)LogLevel.Error, Int("LogLevelLog"));
        }

        [Fact]
        public void LandscapeIsSavedAndTurnsTheScreen()
        {
            Host.Start("SettingsActivity");
            // Ticking the box saves LandscapeModeOn and redraws the activity in landscape, as the
            // screen header shows.
            Host.Click("chckLandscapeOrientation");
            Assert.True(PreferenceUtils.GetBool(Context, "LandscapeModeOn", false));
            Shows("== SettingsActivity (landscape) ==");
        }

        [Fact]
        public void RunPosStartsThePosAndClosesTheSettings()
        {
            Host.Start("SettingsActivity");
            // Run POS leaves WebViewActivity as the only activity, so the settings screen is
            // finished rather than kept behind it.
            Host.Click("Run POS");
            Assert.Equal(new[] { "WebViewActivity" }, Host.Activities.Select(a => a.GetType().Name));
        }

        // External accessory settings

        [Fact]
        public void ChoosingAProviderSavesItAndShowsExactlyItsSettingsAndButtons()
        {
            Open("Embedded payment");
            // With no provider chosen, none of the provider views shows.
            Assert.Empty(ShownProviderViews());
            // The provider is saved under its display name, and each choice replaces the whole set
            // of views. The first provider's register buttons are gone after the second is chosen,
            // and the third shows only the connection test.
            Host.Select("pedSpinner", "NETS");
            Assert.Equal("NETS", Pref("SelectedPaymentServiceProviderKey"));
            Assert.Equal(new[] { "ipAddress", "mainPort", "secondaryPort", "timeout", "useEncryption", "terminalId", "receiptLineWidth", "register", "unregister", "testConnection" }, ShownProviderViews());
            Host.Select("pedSpinner", "Valitor");
            Assert.Equal(new[] { "ipAddress", "mainPort", "timeout", "merchantId", "softwareVersion", "softwareName", "softwareManufacturer", "serialNumber", "password", "testConnection" }, ShownProviderViews());
            Host.Select("pedSpinner", "PAX SmPOS");
            Assert.Equal(new[] { "testConnection" }, ShownProviderViews());
        }

        [Fact]
        public void TypedProviderSettingIsSavedAndARefusedOneShowsTheError()
        {
            Open("Embedded payment");
            Host.Select("pedSpinner", "NETS");
            Host.Type("ipAddress", "10.0.0.7");
            // The port contains a letter o, so the provider refuses it. The saved port stays an
            // empty string and the error appears on the port's layout, while the accepted address
            // shows no error.
            Host.Type("mainPort", "60o1");
            Assert.Equal(("10.0.0.7", ""), (Setting(SettingType.IP_ADDRESS), Setting(SettingType.MAIN_PORT)));
            Shows("#mainPortLayout ! Invalid value");
            Hides("#ipAddressLayout");
        }

        [Fact]
        public void EncryptionIsSavedOrFlipsBackWithADialogWhenRefused()
        {
            Open("Embedded payment");
            Host.Select("pedSpinner", "NETS");
            // Without a secondary port, turning encryption on is refused with a dialog and the
            // check box is unticked again. Once port 6002 is entered, the same click is saved as
            // true.
            Host.Click("useEncryption");
            Dialog("Could not change encryption.");
            Shows("#useEncryption [ ] Use encryption");
            Host.Type("secondaryPort", "6002");
            Host.Click("useEncryption");
            Assert.Equal(true, Setting(SettingType.USE_ENCRYPTION));
        }

        [Fact]
        public void RegisterAndUnregisterWithTheTerminalSucceed()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // after Start. The listener is stopped at the end so the port is released.
            var terminal = new TcpListener(IPAddress.Loopback, 0);
            terminal.Start();
            Open("Embedded payment");
            Host.Select("pedSpinner", "NETS");
            Host.Type("ipAddress", "127.0.0.1");
            Host.Type("mainPort", ((IPEndPoint)terminal.LocalEndpoint).Port.ToString());
            Host.Click("Register");
            Dialog("Registered.");
            Host.Click("Unregister");
            Dialog("Unregistered.");
            terminal.Stop();
        }

        [Fact]
        public void RegisterWithNoTerminalAndUnregisterWhenNotRegisteredFail()
        {
            Open("Embedded payment");
            Host.Select("pedSpinner", "NETS");
            // No address or port was typed, so registering fails, and unregistering then fails as
            // well.
            Host.Click("Register");
            Dialog("Registration failed.");
            Host.Click("Unregister");
            Dialog("Unregistering failed.");
        }

        [Fact]
        public void TestConnectionToAWorkingTerminalIsOk()
        {
            Open("Embedded payment");
            // The provider named Simulated answers the connection test without any network setup.
            Host.Select("pedSpinner", "Simulated");
            Host.Click("Test connection");
            Dialog("Connection OK.");
        }

        [Fact]
        public void TestConnectionWhereNothingAnswersShowsProgressThenTheError()
        {
            Open("Embedded payment");
            Host.Select("pedSpinner", "NETS");
            Host.Click("Test connection");
            // The progress dialog is checked before the result, and the trailing newline makes the
            // match end at its message.
            Shows("dialog: Testing connection...\n");
            Dialog("Connection failed.");
        }

        [Fact]
        public void ChoosingABluetoothPrinterListsThePairedDevicesAndSavesTheChosenOne()
        {
            // Two printers are paired so the spinner must list both. The starred entry is the
            // selected one, here the first.
            Devices.Pair("ZQ110 A", "00:01:90:AA:00:01");
            Devices.Pair("ZQ110 B", "00:01:90:AA:00:02");
            Open("Embedded payment");
            Host.Select("printerSpinner", "Zebra ZQ110");
            Shows("#printerBluetoothSpinner {*ZQ110 A* | ZQ110 B}");
            Host.Select("printerBluetoothSpinner", "ZQ110 B");
            // The printer type is saved as its PrinterTypes int, and the chosen device is saved by
            // its address.
            Assert.Equal(((int)PrinterTypes.ZQ110, "00:01:90:AA:00:02"), (Int("SelectedPrinter"), Pref("PrinterBluetoothAddress")));
        }

        [Fact]
        public void ChoosingANetworkPrinterShowsItsAddressModelsAndLanguagesAndSavesThem()
        {
            var printer = Devices.Pair("SPP-R200III", "00:01:90:AA:00:01");
            Open("Embedded payment");
            // A test print on this type is made and its three lines awaited before the printer
            // type changes.
            Host.Select("printerSpinner", "PAX Sanmi K3");
            Host.Click("Test print");
            Assert.True(Host.WaitFor(() => printer.Paper.Count == 3));
            Host.Select("printerSpinner", "Epson");
            // The network printer type shows an address field and model and language spinners,
            // each with its first entry selected, and it hides the Bluetooth device list.
            Shows("#printerNetworkAddress [Network address: ]", "#printerModelSpinner {*TM70* |", "#printerLanguageSpinner {*Ank* |");
            Hides("#printerBluetoothSpinner");
            // One part of this address is above 255, so it is refused with an error and no address
            // is saved, which is why Pref gives null.
            Host.Type("printerNetworkAddress", "10.0.0.300");
            Shows("#printerNetworkAddressLayout ! Enter a valid network address.");
            Assert.Null(Pref("PrinterIpAddress"));
            Host.Type("printerNetworkAddress", "10.0.0.30");
            Host.Select("printerModelSpinner", "T88V");
            Host.Select("printerLanguageSpinner", "Chinese");
            // Type, model and language are saved as the ints of their enums, and the address is
            // saved as text.
            Assert.Equal(((int)PrinterTypes.EPSON, "10.0.0.30", (int)PrinterModels.T88V, (int)PrinterLanguages.Chinese),
                (Int("SelectedPrinter"), Pref("PrinterIpAddress"), Int("PrinterModel"), Int("PrinterLanguage")));
        }

        [Fact]
        public void PrintWidthIsSavedAndANonNumberShowsItsError()
        {
            Open("Embedded payment");
            Host.Select("printerSpinner", "Zebra ZQ220");
            // This type's print width field starts at 48. "4O" with a letter O is refused, and the
            // next valid number is saved as an int.
            Shows("#printWidth [Print width: 48]");
            Host.Type("printWidth", "4O");
            Shows("#printWidthLayout ! Enter a valid print width.");
            Host.Type("printWidth", "40");
            Assert.Equal(40, Int("PrinterPrintWidth"));
        }

        [Fact]
        public void TestPrintPrintsTheThreeTestLinesOnTheSelectedPrinter()
        {
            var printer = Devices.Pair("SPP-R200III", "00:01:90:AA:00:01");
            Open("Embedded payment");
            Host.Select("printerSpinner", "PAX Sanmi K3");
            Host.Click("Test print");
            // Printing runs in the background, so the test waits for the third line. Only the
            // middle of the three identical lines prints double size.
            Assert.True(Host.WaitFor(() => printer.Paper.Count == 3));
            Assert.Equal(new[] { "TEXT Printer test successful", "TEXT(double) Printer test successful", "TEXT Printer test successful" }, printer.Paper);
        }

        // Menu

        [Fact]
        public void ErrorLogMenuOpensTheErrorLog()
        {
            Host.Start("SettingsActivity");
            // The menu item opens ErrorLogActivity on top of the settings screen.
            Host.Menu("Error log");
            Assert.IsType<ErrorLogActivity>(Host.Top);
        }

        [Fact]
        public void ExportWritesTheSettingsWithoutSensitiveOnesAndSendsThem()
        {
            // The storage permissions are granted beforehand so export runs without asking for
            // them.
            Host.GrantedPermissions.UnionWith(StoragePermissions);
            Open("Embedded payment");
            Host.Select("pedSpinner", "Valitor");
            Host.Type("merchantId", "M-1");
            Host.Type("password", "terminal-secret");
            Host.Menu("Export config");
            // Export sends exactly one intent: a chooser wrapping an ACTION_SEND whose stream is
            // the config file's content URI.
            var chooser = Host.SentIntents.Single().Intent;
            var mail = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal((Intent.ActionChooser, Intent.ActionSend, "content://com.melrivik.appshell/AppShellConfig.xml"),
                (chooser.Action, mail.Action, mail.GetParcelableExtra(Intent.ExtraStream).ToString()));
            // The file is written to the app's external files folder. It keeps the URL and
            // merchant id but leaves out the terminal password.
            var xml = File.ReadAllText(Path.Combine(Context.GetExternalFilesDir(null).Path, "AppShellConfig.xml"));
            Assert.Contains("<Url>https://posserver.example/pos/tablet.aspx</Url>", xml);
            Assert.Contains("<EftMerchantId>M-1</EftMerchantId>", xml);
            Assert.DoesNotContain("terminal-secret", xml);
        }

        [Fact]
        public void ExportWorksWithNoPaymentDevice()
        {
            Host.Start("SettingsActivity");
            Host.Menu("Export config");
            Assert.Single(Host.SentIntents);
            // With no payment provider chosen, export still writes the file and sends one intent,
            // with 0 as the selected device.
            Assert.Contains("<EftSelectedDevice>0</EftSelectedDevice>", File.ReadAllText(Path.Combine(Context.GetExternalFilesDir(null).Path, "AppShellConfig.xml")));
        }

        [Fact]
        public void ImportShowsWhatItReadAndOnYesAppliesItAndRestartsTheSettings()
        {
            // A file in the LSRetail folder is read without a chooser. EftSelectedDevice 3 is
            // shown by its provider name, and PrinterSelectedDevice 7 selects the network printer
            // type, as the expected screen shows.
            Write(LSRetailFolder, "pos.xml", "<SettingsConfig><Url>https://pos.example/imported</Url><UserName>anna</UserName><Password>pw</Password>"
                + "<EftSelectedDevice>3</EftSelectedDevice><EftIpAddress>10.1.1.1</EftIpAddress><EftMainPort>6001</EftMainPort>"
                + $"<PrinterSelectedDevice>7</PrinterSelectedDevice><PrinterPrintWidth>42</PrinterPrintWidth><PrinterNetworkAddress>10.0.0.9</PrinterNetworkAddress>"
                + $"<PrinterModel>{(int)PrinterModels.T88V}</PrinterModel><PrinterLanguage>{(int)PrinterLanguages.Chinese}</PrinterLanguage></SettingsConfig>");
            var settings = Host.Start("SettingsActivity");
            Host.Menu("Import config");
            // The confirmation dialog lists what was read before anything is applied.
            Shows("dialog: Update settings? - Read from the config file:", "NAV URL: https://pos.example/imported\nEFT device: NETS\n");
            Host.Answer("Yes");
            // Yes restarts the settings screen: one activity remains, and it is a new instance
            // whose fields show the imported login.
            Assert.NotSame(settings, Assert.Single(Host.Activities));
            Shows("[POS URL: https://pos.example/imported]", "[Username: anna]", "[Password: pw]");
            Host.Click("Embedded payment");
            // The second tab shows the imported provider with its address and port, and the
            // network printer with its address, model and language. Print width is checked in
            // preferences instead.
            Shows("*NETS*", "#ipAddress [IP address: 10.1.1.1]", "#mainPort [Main port: 6001]", "#printerSpinner {PAX SmPOS | Android printer | Star | *Epson*",
                "#printerNetworkAddress [Network address: 10.0.0.9]", "*T88V*", "*Chinese*");
            Assert.Equal(42, Int("PrinterPrintWidth"));
        }

        [Fact]
        public void ImportWithNoFileAsksForStorageThenOffersToChooseOneAndReadsTheChosenFile()
        {
            // The file goes to Download, not LSRetail, so import finds nothing there and has to
            // offer the chooser.
            var chosen = Write(Host.Folder("Download").Path, "chosen.xml", "<SettingsConfig><Url>https://pos.example/chosen</Url></SettingsConfig>");
            Host.Start("SettingsActivity");
            Host.Menu("Import config");
            // Import asks for the storage permissions before searching, and all three end up
            // granted.
            Assert.Superset(StoragePermissions.ToHashSet(), Host.GrantedPermissions);
            Shows($"dialog: No config file found in {LSRetailFolder}. Do you want to choose a file?");
            Host.Answer("Choose");
            var open = Host.SentIntents.Single();
            // Choose sends one ACTION_OPEN_DOCUMENT intent limited to text/xml.
            Assert.Equal((Intent.ActionOpenDocument, "text/xml"), (open.Intent.Action, open.Intent.Type));
            // The reply returns a downloads documents content URI for the written file. Import
            // reads that file and shows it in the same confirmation dialog.
            Host.Reply(open, Result.Ok, new Intent().SetData(Host.ContentUri("com.android.providers.downloads.documents", chosen)));
            Shows("NAV URL: https://pos.example/chosen");
            Host.Answer("Yes");
            Shows("[POS URL: https://pos.example/chosen]");
        }

        [Fact]
        public void AMalformedConfigShowsCouldNotOpenConfig()
        {
            // The file stops inside an unclosed element, so reading it fails and import shows an
            // error dialog instead of the confirmation.
            Write(LSRetailFolder, "broken.xml", "<SettingsConfig><Url>");
            Host.Start("SettingsActivity");
            Host.Menu("Import config");
            Shows("dialog: Could not open the config file.");
        }
    }
}

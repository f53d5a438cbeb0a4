// The error log screen as the settings menu opens it: tabs per log type, the display level, row details, e-mailing logs.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidHost;
using AndroidX.RecyclerView.Widget;
using LSPay.Domain;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using SytaNia.Utils;
using Xunit;

namespace SytaNia.Tests
{
    /// <summary>
    /// Each test sees only the log rows it writes inside OpenErrorLog, because the HostTest
    /// constructor starts every test from fresh app data.
    /// </summary>
    public class ErrorLogTests : HostTest
    {
        private static readonly string NL = Environment.NewLine;

        // The settings screen creates LOGTABLE; the rows are logged before the error log is opened from its menu.
        private static void OpenErrorLog(Action log)
        {
            Host.Start("SettingsActivity");
            log();
            Host.Menu("Error log");
        }

        // A payment SDK log line (a MelveDex log), as the app hands the SDK its log service.
        private static ILogService Sdk() => new LogService(new LogRepository());

        /// <summary>
        /// Returns an exception that has really been thrown, so its StackTrace is filled in; an
        /// exception that is only constructed has a null StackTrace, and the row details test
        /// compares that trace text.
        /// </summary>
        private static Exception Thrown()
        {
            try { throw new InvalidOperationException("Card reader timeout"); }
            catch (Exception e) { return e; }
        }

        // The file a chooser's ACTION_SEND shares, as the receiving app reads it through the content URI.
        private static (string Uri, string Path) Shared()
        {
            // Takes the last sent intent, which must be the chooser an e-mail menu entry starts,
            // and unwraps the ACTION_SEND from its EXTRA_INTENT extra.
            var chooser = Host.SentIntents.Last().Intent;
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal((Intent.ActionSend, "message/rfc822"), (send.Action, send.Type));
            var uri = (Android.Net.Uri)send.GetParcelableExtra(Intent.ExtraStream);
            // Opening the URI for reading through the content resolver checks that the app's
            // provider serves the file, not only that a URI was built.
            Assert.NotNull(Application.Context.ContentResolver.OpenFileDescriptor(uri, "r"));
            // The name is the URI's last segment, for example appshell_logs.txt, and it is read
            // back from the app's external files directory so the test can check the shared
            // contents.
            var name = uri.ToString().Substring(uri.ToString().LastIndexOf('/') + 1);
            return (uri.ToString(), Path.Combine(Application.Context.GetExternalFilesDir(null).Path, name));
        }

        /// <summary>
        /// Rows load after the screen appears, so tests wait until a row body starting with the
        /// given text is on screen before asserting on the rest of it.
        /// </summary>
        private static void WaitForRow(string text) => Assert.True(Host.WaitFor(() => Host.Screen().Contains("#item_body " + text)));

        [Fact]
        public void EachTabListsItsLogTypesErrorRows()
        {
            // One AppShell error, one AppShell information row and one SDK error with an
            // exception: at the starting level, Error, only the two errors show, each on its own
            // tab.
            OpenErrorLog(() =>
            {
                LogService.Log(LogLevel.Error, "Printer not found");
                LogService.Log(LogLevel.Information, "POS started");
                Sdk().Error("Terminal offline", Thrown());
            });
            WaitForRow("Printer not found");
            var screen = Host.Screen();
            Assert.Contains("#tablayout tabs: [AppShell] MelveDex", screen);
            Assert.Contains("#item_body Printer not found", screen);
            // The information row is below the Error level, and the SDK row belongs to the other
            // tab.
            Assert.DoesNotContain("POS started", screen);
            Assert.DoesNotContain("Terminal offline", screen);
            Host.Click("MelveDex");
            WaitForRow("Terminal offline");
            screen = Host.Screen();
            Assert.Contains("#tablayout tabs: AppShell [MelveDex]", screen);
            // An SDK error row's body is its message with the exception's message on the next
            // line.
            Assert.Contains("#item_body Terminal offline" + NL + "Card reader timeout", screen);
            Assert.DoesNotContain("Printer not found", screen);
        }

        [Fact]
        public void TappingARowShowsItsTimeMessageAndStackTrace()
        {
            var error = Thrown();
            OpenErrorLog(() => Sdk().Error("Terminal offline", error));
            Host.Click("MelveDex");
            WaitForRow("Terminal offline");
            var message = "Terminal offline" + NL + "Card reader timeout";
            // A row is clicked by its whole body text: message, a blank line, then the stack
            // trace.
            Host.Click(message + NL + NL + error.StackTrace);
            // The row title holds the logged time; it is read from the screen so the dialog check
            // does not depend on how times are formatted.
            var time = Host.Screen().Split('\n').Single(line => line.StartsWith("#item_title ")).Substring("#item_title ".Length);
            Assert.Contains("dialog: " + time + " - " + message + NL + NL + error.StackTrace + " <OK>", Host.Screen());
        }

        [Fact]
        public void AChosenLevelIsSavedShownAndReloadsTheList()
        {
            OpenErrorLog(() => LogService.Log(LogLevel.Information, "POS started"));
            Assert.Contains("menu: Error | E-mail AppShell logs | E-mail MelveDex logs", Host.Screen());
            Host.Menu("Error");
            // Only these three levels are offered, in this order; Debug is not among them.
            Assert.Contains("popup: Information | Additional info | Error", Host.Screen());
            Host.Answer("Information");
            WaitForRow("POS started");
            // The choice is saved as the LogLevel's integer under LogLevelDisplay, and the -1
            // default makes a missing value fail the check.
            Assert.Equal((int)LogLevel.Information, PreferenceUtils.GetInt(Application.Context, "LogLevelDisplay", -1));
            Assert.Contains("menu: Information |", Host.Screen());
        }

        [Fact]
        public void EmailLogsSharesTheListedRowsOfTheTabAsText()
        {
            OpenErrorLog(() =>
            {
                LogService.Log(LogLevel.Error, "Printer not found");
                LogService.Log(LogLevel.Information, "POS started");
                Sdk().Error("Terminal offline", null);
            });
            WaitForRow("Printer not found");
            Host.Menu("E-mail AppShell logs");
            var shared = Shared();
            Assert.Equal("content://com.melrivik.appshell/appshell_logs.txt", shared.Uri);
            var text = File.ReadAllText(shared.Path);
            // Each listed row's message sits on its own line; the information row, hidden at level
            // Error, is left out of the text.
            Assert.Contains(NL + "Printer not found" + NL, text);
            Assert.DoesNotContain("POS started", text);
            Host.Click("MelveDex");
            WaitForRow("Terminal offline");
            // The same entry now shares the selected MelveDex tab's rows, under a file name for
            // that tab.
            Host.Menu("E-mail AppShell logs");
            shared = Shared();
            Assert.Equal("content://com.melrivik.appshell/melvedex_logs.txt", shared.Uri);
            Assert.Contains(NL + "Terminal offline" + NL, File.ReadAllText(shared.Path));
        }

        [Fact]
        public void EmailMelveDexLogsSendsACopyOfTheDatabase()
        {
            OpenErrorLog(() => Sdk().Error("Terminal offline", null));
            Host.Menu("E-mail MelveDex logs");
            var shared = Shared();
            Assert.Equal("content://com.melrivik.appshell/MelriVikMobilePos.db3", shared.Uri);
            // The second e-mail entry shares the SQLite database file itself, byte for byte equal
            // to the file at SqliteHelper.DatabaseFilePath.
            Assert.Equal(File.ReadAllBytes(SqliteHelper.DatabaseFilePath), File.ReadAllBytes(shared.Path));
        }

        [Fact]
        public void WithoutTheLogTableTheLogErrorDialogShows()
        {
            // Started directly, without the settings screen, so LOGTABLE was never created and
            // reading the rows fails.
            Host.Start("ErrorLogActivity");
            Assert.True(Host.WaitFor(() => Host.TopDialog != null));
            var screen = Host.Screen();
            Assert.Contains("dialog: Could not read the log. <OK>", screen);
            Assert.DoesNotContain("#item_title", screen);
        }

        [Fact]
        public void AtAdditionalInfoEveryLevelButDebugShowsColouredByItsLevel()
        {
            OpenErrorLog(() =>
            {
                LogService.Log(LogLevel.Error, "Printer not found");
                LogService.Log(LogLevel.Information, "POS started");
                LogService.Log(LogLevel.AdditionalInfo, "Page loaded");
                LogService.Log(LogLevel.Debug, "Bridge call");
            });
            WaitForRow("Printer not found");
            Host.Menu("Error");
            Host.Answer("Additional info");
            WaitForRow("Page loaded");
            Assert.DoesNotContain("Bridge call", Host.Screen());
            // Colours are not part of the screen text, so the row views are read on the main
            // thread and each row's type_view background resource is collected in child order.
            var colours = Host.Main.Run(() =>
            {
                var rows = Host.Top.FindViewById<RecyclerView>(Resource.Id.logRecyclerView);
                return Enumerable.Range(0, rows.ChildCount).Select(i => rows.GetChildAt(i).FindViewById(Resource.Id.type_view).BackgroundResource).ToArray();
            });
            Assert.Equal(new[] { Resource.Color.app_time_color, Resource.Color.app_option_color, Resource.Color.app_time_background }, colours);
        }
    }
}

/*
 * Drives the app's PaymentService through connecting, purchases, refunds, voids, cancelling,
 * pairing, provider settings, barcode scans and logging, and checks the responses, events and log
 * rows that come back. The service is fetched for each test after the HostTest constructor has
 * cleared its static field, and every test selects a provider first. Most transactions run on the
 * SIMULATED provider after a synchronous connect, while some tests only select a provider. Tests
 * that read logs first create LOGTABLE with Sql.LogTable, since no activity runs here to create
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.App;
using AndroidHost;
using Domain.DataModel.AppShell.NavObjects;
using LSPay;
using LSPay.Domain.ExternalAccessoryManagement;
using LSPay.Droid;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using Xunit;
using AmountBreakdown = Domain.DataModel.AppShell.NavObjects.AmountBreakdown;
using SettingType = LSPay.Domain.ExternalAccessoryManagement.SettingType;

namespace SytaNia.Tests
{
    // Card payments through PaymentService as the app calls it, against the LS Pay stand-in's terminals.
    public class PaymentTests : HostTest
    {
        /// <summary>
        /// The test's one service object; tests that call Simulated() and then use service act on
        /// the same connected instance.
        /// </summary>
        private readonly PaymentService service;

        public PaymentTests()
        {
            service = PaymentService.GetPaymentService(Application.Context);
        }

        private static AmountBreakdown Amount(decimal total)
        {
            return new AmountBreakdown { TotalAmount = total, CurrencyCode = "EUR" };
        }

        /// <summary>
        /// Selects the SIMULATED provider and connects synchronously before any transaction; the
        /// refund test that skips InitConnectionSync gets no response at all.
        /// </summary>
        private PaymentService Simulated()
        {
            service.SetPaymentServiceProvider(ExternalAccessoryType.SIMULATED);
            service.InitConnectionSync();
            return service;
        }

        private static List<Log> Logs(LogType type)
        {
            // Reads the rows of one log type at level Verbose, blocking on the task's Result.
            return new LogService(new LogRepository()).GetAsync(LogLevel.Verbose, type).Result;
        }

        [Fact]
        public void ConnectingRaisesConnectedAndTerminatingDisconnected()
        {
            // The handler is attached before connecting so the status raised during
            // InitConnectionSync is caught; only the last status is checked each time.
            var statuses = new List<ConnectionStatus>();
            service.OnConnectionChanged += (sender, status) => statuses.Add(status);
            Simulated();
            Assert.Equal(ConnectionStatus.Connected, statuses.Last());
            service.TerminateConnectionSync();
            Assert.Equal(ConnectionStatus.Disconnected, statuses.Last());
        }

        [Fact]
        public void PurchaseIsApprovedWithItsAmountCurrencyAndIdOnTheReceipts()
        {
            var response = Simulated().PurchaseSync(Amount(12.50m), "client-1");
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            // TransactionId comes back as the client id passed to PurchaseSync; the terminal's own
            // reference is EFTTransactionId, which the void and last-transaction tests use.
            Assert.Equal((12.50m, "EUR", "client-1"), (response.AmountBreakdown.TotalAmount, response.AmountBreakdown.CurrencyCode, response.Ids.TransactionId));
            Assert.Contains(response.MerchantReceipt.Lines, line => line.Line.EndsWith("EUR 12.50"));
            Assert.Contains(response.CustomerReceipt.Lines, line => line.Line.EndsWith("EUR 12.50"));
        }

        [Fact]
        public void RefundIsApproved()
        {
            var response = Simulated().RefundSync(Amount(5m));
            Assert.Equal((AuthorizationStatus.Approved, TransactionType.Refund, 5m), (response.AuthorizationStatus, response.TransactionType, response.AmountBreakdown.TotalAmount));
        }

        [Fact]
        public void VoidOfThePurchasesEftIdIsApprovedForItsAmount()
        {
            var purchase = Simulated().PurchaseSync(Amount(12.50m), "client-1");
            // The void names the purchase by its EFTTransactionId and repeats its amount and
            // client id; the tender type goes in as TenderType.Credit's integer.
            var response = service.VoidSync(Amount(12.50m), (int)TenderType.Credit, "client-1", purchase.Ids.EFTTransactionId);
            Assert.Equal((AuthorizationStatus.Approved, TransactionType.Void, 12.50m), (response.AuthorizationStatus, response.TransactionType, response.AmountBreakdown.TotalAmount));
        }

        [Fact]
        public void LastTransactionIsThePurchase()
        {
            var purchase = Simulated().PurchaseSync(Amount(12.50m), "client-1");
            var last = service.GetLastTransactionSync();
            Assert.Equal((purchase.Ids.EFTTransactionId, 12.50m), (last.Ids.EFTTransactionId, last.AmountBreakdown.TotalAmount));
        }

        [Fact]
        public void CancelWhileTheTerminalWaitsForTheCardCancelsThePurchase()
        {
            var progress = new List<string>();
            // The handler cancels from inside the progress callback once the terminal prompts for
            // a card, so PurchaseSync returns a Cancelled response rather than an approval.
            PaymentService.ProgressUpdateEventHandler cancel = message =>
            {
                progress.Add(message);
                if (message == "Present card")
                {
                    service.CancelSync();
                }
            };
            service.OnProgressUpdate += cancel;
            var response = Simulated().PurchaseSync(Amount(12.50m), "client-1");
            service.OnProgressUpdate -= cancel;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            // The card prompt is the first progress message and the terminal's CANCELLED status
            // the last.
            Assert.Equal(("Present card", "CANCELLED"), (progress.First(), progress.Last()));
        }

        [Fact]
        public void AResponseGivesThePagesShapes()
        {
            var response = Simulated().PurchaseSync(Amount(12.50m), "client-1");
            // ConvertResponse maps the terminal's EFTTransactionId to TransactionId and the passed
            // client id to ClientId, and keeps the receipt lines as plain strings in Values.
            var converted = service.ConvertResponse(response);
            Assert.Equal((response.Ids.EFTTransactionId, "client-1", 12.50m), (converted.TransactionId, converted.ClientId, converted.AmountBreakdown.TotalAmount));
            Assert.Equal(response.CustomerReceipt.Lines.Select(line => line.Line), converted.CustomerReceipt.Values);
            // EFTTransactionResponse wraps the same response with receipt line objects held in
            // Lines.Values, in the same order as the original.
            var page = new EFTTransactionResponse(response);
            Assert.Equal((AuthorizationStatus.Approved, "EUR", response.Ids.EFTTransactionId), (page.AuthorizationStatus, page.AmountBreakdown.CurrencyCode, page.IDs.EFTTransactionId));
            Assert.Equal(response.MerchantReceipt.Lines.Select(line => line.Line), page.MerchantReceipt.Lines.Values.Select(line => line.Line));
        }

        [Fact]
        public void PisPurchaseGoesToThePaxAppAndItsAnswerIsRead()
        {
            // ExternalAccessoryType.PAX is a PIS provider: PurchaseSync returns null at once and
            // the purchase goes to the payment app as an intent.
            service.SetPaymentServiceProvider(ExternalAccessoryType.PAX);
            Assert.True(service.IsPIS());
            Assert.Null(service.PurchaseSync(Amount(12.50m), "client-1"));
            Host.Idle();
            // The payment app's approved answer carries the receiving activity's name as its data
            // URI scheme.
            var answer = PaxApp.Answer(Host.SentIntents.Single(sent => sent.Intent.Package == PaxTerminal.Package).Intent, true);
            Assert.Equal("DordaVia.AppShell.MelveDexPisResponseActivity", answer.Data.Scheme);
            // GetPisTransactionResponse reads that answer intent back into a response with the
            // original amount and client id.
            var response = service.GetPisTransactionResponse(answer);
            Assert.Equal((AuthorizationStatus.Approved, 12.50m, "client-1"), (response.AuthorizationStatus, response.AmountBreakdown.TotalAmount, response.Ids.TransactionId));
        }

        [Fact]
        public void ProviderSettingsAreListedKeptAndChecked()
        {
            service.SetPaymentServiceProvider(ExternalAccessoryType.NotSpecified);
            Assert.Null(service.GetPaymentProviderSettings());
            service.SetPaymentServiceProvider(ExternalAccessoryType.NETS);
            service.SetPaymentProviderSetting(SettingType.MAIN_PORT, "6001");
            Assert.Equal("6001", service.GetPaymentProviderSettings().Single(setting => setting.Key == SettingType.MAIN_PORT).Value);
            // A port value containing a letter is refused with an EAException.
            Assert.Throws<EAException>(() => service.SetPaymentProviderSetting(SettingType.MAIN_PORT, "60o1"));
        }

        [Fact]
        public async Task PairingRaisesTheCodeAndUnpairingUndoesIt()
        {
            var codes = new List<string>();
            service.PairEvent += (sender, code) => codes.Add(code);
            service.SetPaymentServiceProvider(ExternalAccessoryType.SIMULATED);
            Assert.True(await service.PairDeviceAsync());
            Assert.Matches("^[0-9]{6}$", Assert.Single(codes));
            Assert.True(await service.UnpairDeviceAsync());
            // A second unpair returns false because nothing is paired any more.
            Assert.False(await service.UnpairDeviceAsync());
        }

        [Fact]
        public async Task ANetworkTerminalWhereNothingAnswersIsNotConnected()
        {
            // Port 0 lets the OS choose a free port; stopping the listener at once leaves a
            // loopback port where nothing answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            service.SetPaymentServiceProvider(ExternalAccessoryType.NETS);
            service.SetPaymentProviderSetting(SettingType.IP_ADDRESS, "127.0.0.1");
            service.SetPaymentProviderSetting(SettingType.MAIN_PORT, port);
            Assert.Equal(ConnectionStatus.NotConnected, await service.GetConnectionStatus());
        }

        [Fact]
        public async Task AScanOnTheTerminalsReaderReachesTheApp()
        {
            var scans = new List<(string, BarcodeType)>();
            service.OnBarcodeScanned += (code, type) => scans.Add((code, type));
            service.SetPaymentServiceProvider(ExternalAccessoryType.SIMULATED);
            // The code is held on the simulated terminal before scanning starts, so
            // StartBarcodeScanner reads it and OnBarcodeScanned is raised exactly once.
            SimulatedTerminal.HoldBarcode("5701234567899", BarcodeType.EAN13);
            Assert.True(await service.StartBarcodeScanner());
            Assert.Equal(("5701234567899", BarcodeType.EAN13), Assert.Single(scans));
        }

        [Fact]
        public void TheTerminalDeclinesATotalOfZero()
        {
            var response = Simulated().PurchaseSync(Amount(0m), "client-1");
            Assert.Equal((AuthorizationStatus.Declined, ResultCode.Error), (response.AuthorizationStatus, response.ResultCode));
        }

        [Fact]
        public void ARefundWhoseSessionCannotStartAnswersNothingAndTheAppLogsWhy()
        {
            // LOGTABLE is created so the failure has somewhere to be written; the refund runs
            // without InitConnectionSync.
            DB.CreateTables("", Sql.LogTable);
            service.SetPaymentServiceProvider(ExternalAccessoryType.SIMULATED);
            Assert.Null(service.RefundSync(Amount(5m)));
            // RefundSync gives null, and the reason is one AppShell error row naming
            // StartSessionAsync.
            var log = Assert.Single(Logs(LogType.AppShell));
            Assert.Equal(LogLevel.Error, log.LogLevel);
            Assert.Contains("StartSessionAsync failed", log.Message);
        }

        [Fact]
        public void ThePaymentSdksLogLinesAreMelveDexLogs()
        {
            DB.CreateTables("", Sql.LogTable);
            // With LOGTABLE present, the SDK's own line for the approved purchase is stored under
            // LogType.MelveDex, and nothing is stored under AppShell.
            Simulated().PurchaseSync(Amount(12.50m), "client-1");
            Assert.Contains(Logs(LogType.MelveDex), log => log.Message == "SIMULATED: Purchase 12.50 EUR APPROVED");
            Assert.Empty(Logs(LogType.AppShell));
        }
    }

    /// <summary>
    /// Holds the LOGTABLE statement for tests that log without starting an activity; IF NOT EXISTS
    /// lets it run when the table already exists, and ID and CREATEDATE fill themselves.
    /// </summary>
    internal static class Sql
    {
        // The LOGTABLE the app's activities create.
        public const string LogTable = @"CREATE TABLE IF NOT EXISTS LOGTABLE(ID integer PRIMARY KEY AUTOINCREMENT NOT NULL,
            LOGLEVEL smallint NOT NULL, LOGTYPE smallint NOT NULL, MESSAGE nvarchar(2000) NULL COLLATE NOCASE,
            STACKTRACE nvarchar(2000) NULL COLLATE NOCASE, CREATEDATE datetime NOT NULL DEFAULT (datetime('now', 'localtime')));";
    }
}

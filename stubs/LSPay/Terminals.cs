// Stand-in for the LS Pay terminals (devices) behind PluginFactory.GetEAM: SIMULATED is a working in-process terminal,
// PAX a payment app on the same device reached by intents, the network terminals a TCP address where nothing answers
// here. Each provider's settings are kept in CrossSettings; a terminal's own state lives on its host device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using AndroidHost;
using Domain.DataModel.AppShell.NavObjects;
using LSPay.Domain;
using LSPay.Domain.EFT;
using LSPay.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;
using Plugin.Settings;
using static LSPay.Domain.ExternalAccessoryManagement.SettingType;
using AmountBreakdown = LSPay.Domain.EFT.AmountBreakdown;
using ErrorCode = LSPay.EAException.EAErrorCode;
using Receipt = LSPay.Domain.EFT.Receipt;
using Setting = LSPay.Domain.ExternalAccessoryManagement.Setting;
using SettingType = LSPay.Domain.ExternalAccessoryManagement.SettingType;

namespace LSPay.Factory.Droid
{
    public class PluginFactory
    {
        private static readonly PluginFactory factory = new PluginFactory();

        public static PluginFactory GetPluginFactory()
        {
            return factory;
        }

        public IEAManagement GetEAM(ExternalAccessoryType type, string platform)
        {
            switch (type)
            {
                case ExternalAccessoryType.SIMULATED:
                    return new LSPay.Droid.SimulatedTerminal();
                case ExternalAccessoryType.PAX:
                    return new LSPay.Droid.PaxTerminal();
                case ExternalAccessoryType.NETS:
                    return new LSPay.Droid.NetsTerminal();
                case ExternalAccessoryType.VALITOR:
                case ExternalAccessoryType.ADYEN_CLOUD:
                case ExternalAccessoryType.ADYEN_LOCAL:
                    return new LSPay.Droid.NetworkTerminal(type);
                default:
                    throw new NotSupportedException(type + " has no terminal in this stand-in");
            }
        }
    }
}

namespace LSPay.Droid
{
    // A provider's settings: which it has, their checks, stored per provider.
    public class SettingsService : ISettingsService
    {
        private static readonly Dictionary<ExternalAccessoryType, SettingType[]> owned = new Dictionary<ExternalAccessoryType, SettingType[]>
        {
            [ExternalAccessoryType.SIMULATED] = new[] { RECEIPT_LINE_WIDTH, USER_FIELD_ON_RECEIPT },
            [ExternalAccessoryType.PAX] = new SettingType[0],
            [ExternalAccessoryType.NETS] = new[] { IP_ADDRESS, MAIN_PORT, SECONDARY_PORT, TIMEOUT, USE_ENCRYPTION, TERMINAL_ID, RECEIPT_LINE_WIDTH },
            [ExternalAccessoryType.VALITOR] = new[] { IP_ADDRESS, MAIN_PORT, TIMEOUT, MERCHANT_ID, SOFTWARE_NAME, SOFTWARE_VERSION, SOFTWARE_MANUFACTURER, SERIAL_NUMBER, PASSWORD },
            [ExternalAccessoryType.ADYEN_CLOUD] = new[] { HOST_ADDRESS, MAIN_PORT, ENVIRONMENT, API_KEY, CONNECTION, SALE_ID, TERMINAL_ID, KEY_IDENTIFIER, PASSWORD, VERSION },
            [ExternalAccessoryType.ADYEN_LOCAL] = new[] { IP_ADDRESS, MAIN_PORT, TIMEOUT, SALE_ID, TERMINAL_ID, KEY_IDENTIFIER, PASSWORD, VERSION }
        };

        private readonly ExternalAccessoryType type;

        public SettingsService(ExternalAccessoryType type)
        {
            this.type = type;
        }

        public List<Setting> GetAllSettings()
        {
            return owned[type].Select(key => new Setting
            {
                Key = key,
                Value = key == USE_ENCRYPTION ? (object)bool.Parse(Value(key)) : Value(key),
                SensitiveData = key == PASSWORD || key == API_KEY
            }).ToList();
        }

        // Refuses a setting the provider does not have, numbers that are none, an address that is no IPv4 address,
        // and encryption on NETS without a secondary port (it carries the encrypted channel).
        public void UpdateValue(SettingType key, object value)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? "";
            bool valid;
            switch (key)
            {
                case IP_ADDRESS:
                    valid = text.Split('.').Length == 4 && IPAddress.TryParse(text, out _);
                    break;
                case MAIN_PORT:
                case SECONDARY_PORT:
                    valid = int.TryParse(text, out var port) && port > 0 && port < 65536;
                    break;
                case TIMEOUT:
                case RECEIPT_LINE_WIDTH:
                    valid = int.TryParse(text, out var number) && number > 0;
                    break;
                case USE_ENCRYPTION:
                    valid = bool.TryParse(text, out var on) && (!on || Value(SECONDARY_PORT) != "");
                    break;
                default:
                    valid = true;
                    break;
            }
            if (!owned[type].Contains(key) || !valid)
            {
                throw new EAException(ErrorCode.InvalidSetting, $"{type} refuses {key} = '{text}'");
            }
            CrossSettings.Current.AddOrUpdateValue(StoreKey(key), text);
        }

        // The stored value, or the default: timeout 30 s, 32 characters a receipt line, no encryption, else unset.
        internal string Value(SettingType key)
        {
            var fallback = key == TIMEOUT ? "30" : key == RECEIPT_LINE_WIDTH ? "32" : key == USE_ENCRYPTION ? "False" : "";
            return CrossSettings.Current.GetValueOrDefault(StoreKey(key), fallback);
        }

        private string StoreKey(SettingType key)
        {
            return $"LSPay.{type}.{(int)key}";
        }
    }

    public abstract class Terminal : IEAManagement, IEFT
    {
        protected readonly ExternalAccessoryType type;
        protected readonly SettingsService settings;
        protected ILogService log;
        protected ConnectionStatus status = ConnectionStatus.NotConnected;

        protected Terminal(ExternalAccessoryType type)
        {
            this.type = type;
            settings = new SettingsService(type);
        }

        public event Action<ConnectionStatus> ConnectionStatusChanged;

        public abstract Task InitAsync();

        public virtual Task TerminateAsync()
        {
            status = ConnectionStatus.Disconnected;
            log?.Debug($"{type}: {status}");
            return Task.CompletedTask;
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            return Task.FromResult(status);
        }

        public ISettingsService GetSettingsService()
        {
            return settings;
        }

        public void SetLogService(ILogService logService)
        {
            log = logService;
        }

        public IEFT GetEFT()
        {
            return this;
        }

        protected void SetStatus(ConnectionStatus newStatus)
        {
            status = newStatus;
            log?.Debug($"{type}: {status}");
            ConnectionStatusChanged?.Invoke(status);
        }
    }

    // A working terminal in this process: card payments, sessions, pairing, barcode reader and printer.
    // Its transactions, pairing and the code held in front of its reader are kept on the host's "SIMULATED" device.
    public class SimulatedTerminal : Terminal, IPED, ISession, IGetTransaction, ICancel, IPairOnTerminal, IBarcodeReader, IBarcodeReaderService,
        IPrinter, IReceiptPrinting, IBitmapPrinting, ILineFeedPrinting
    {
        private string session;
        private CancellationTokenSource running;

        public SimulatedTerminal() : base(ExternalAccessoryType.SIMULATED)
        {
        }

        public event Action<string> ProgressUpdate;
        public event Action<string> PairingCodeCreated;
        public event Action<string, BarcodeType> BarcodeRead;

        private static Device Device => Devices.Terminal("SIMULATED");

        // The host holds a code in front of the reader: the next PowerOn scans it.
        public static void HoldBarcode(string code, BarcodeType type)
        {
            Device.Variables["barcode"] = type + " " + code;
        }

        public override Task InitAsync()
        {
            SetStatus(ConnectionStatus.Connected);
            return Task.CompletedTask;
        }

        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest request)
        {
            return Run(TransactionType.Purchase, request, request.AmountBreakdown);
        }

        public Task<TransactionResponse> RefundAsync(RefundRequest request)
        {
            return Run(TransactionType.Refund, request, request.AmountBreakdown);
        }

        // Voids an approved transaction of this terminal, for its amount; an unknown (or already voided) one is declined.
        public Task<TransactionResponse> VoidAsync(VoidRequest request)
        {
            var original = Stored(request.OriginalIds.EFTTransactionId);
            return Run(TransactionType.Void, request, original?.AmountBreakdown, original);
        }

        // Waits for the card (a cancel then ends it), then approves any total above zero.
        private async Task<TransactionResponse> Run(TransactionType transactionType, Request request, AmountBreakdown amounts, TransactionResponse original = null)
        {
            CheckConnected();
            running = new CancellationTokenSource();
            ProgressUpdate?.Invoke("Present card");
            var message = "APPROVED";
            try
            {
                await Task.Delay(50, running.Token);
                ProgressUpdate?.Invoke("Processing");
            }
            catch (TaskCanceledException)
            {
                message = "CANCELLED";
            }
            running = null;
            if (message == "APPROVED" && transactionType == TransactionType.Void && original == null)
            {
                message = "DECLINED: unknown transaction";
            }
            else if (message == "APPROVED" && (amounts?.TotalAmount ?? 0) <= 0)
            {
                message = "DECLINED: total must be above zero";
            }
            var result = message == "APPROVED" ? AuthorizationStatus.Approved : message == "CANCELLED" ? AuthorizationStatus.Cancelled : AuthorizationStatus.Declined;
            var response = Transactions.Build(transactionType, request, amounts, result, message, "SIMULATED TERMINAL",
                int.Parse(settings.Value(RECEIPT_LINE_WIDTH)), settings.Value(USER_FIELD_ON_RECEIPT));
            if (result == AuthorizationStatus.Approved)
            {
                Device.Variables.Remove("tx " + original?.Ids.EFTTransactionId);
                Device.Variables["tx " + response.Ids.EFTTransactionId] = JsonConvert.SerializeObject(response);
                Device.Variables["last"] = response.Ids.EFTTransactionId;
            }
            log?.Debug($"{type}: {transactionType} {response.AmountBreakdown.TotalAmount} {response.AmountBreakdown.CurrencyCode} {message}");
            ProgressUpdate?.Invoke(message);
            return response;
        }

        private void CheckConnected()
        {
            if (status != ConnectionStatus.Connected)
            {
                throw new EAException(ErrorCode.NotConnected, "The SIMULATED terminal is not connected");
            }
        }

        private static TransactionResponse Stored(string eftTransactionId)
        {
            return Device.Variables.TryGetValue("tx " + eftTransactionId, out var json) ? JsonConvert.DeserializeObject<TransactionResponse>(json) : null;
        }

        // The transaction with this EFT id, or the last approved one for an empty id; null when there is none.
        public Task<TransactionResponse> GetTransactionAsync(TransactionIdentification ids)
        {
            CheckConnected();
            var id = string.IsNullOrEmpty(ids.EFTTransactionId) ? (Device.Variables.TryGetValue("last", out var last) ? last : null) : ids.EFTTransactionId;
            return Task.FromResult(Stored(id));
        }

        public Task CancelAsync()
        {
            running?.Cancel();
            return Task.CompletedTask;
        }

        public Task StartSessionAsync(string sessionId)
        {
            CheckConnected();
            if (session != null)
            {
                throw new EAException(ErrorCode.SessionAlreadyOpen, $"Session {session} is still open");
            }
            session = sessionId;
            return Task.CompletedTask;
        }

        public Task FinishSessionAsync()
        {
            session = null;
            return Task.CompletedTask;
        }

        // The terminal shows a pairing code; here it is confirmed at once.
        public Task<bool> PairDeviceAsync()
        {
            var code = new Random().Next(100000, 1000000).ToString();
            PairingCodeCreated?.Invoke(code);
            Device.Variables["paired"] = code;
            log?.Debug($"{type}: paired with code {code}");
            return Task.FromResult(true);
        }

        public Task<bool> UnpairDeviceAsync()
        {
            return Task.FromResult(Device.Variables.Remove("paired"));
        }

        public IBarcodeReaderService GetBarcodeReaderService()
        {
            return this;
        }

        public void PowerOn()
        {
            if (Device.Variables.Remove("barcode", out var held))
            {
                var parts = held.Split(' ', 2);
                BarcodeRead?.Invoke(parts[1], Enum.Parse<BarcodeType>(parts[0]));
            }
        }

        // The reader only reads while PowerOn runs: nothing to switch off.
        public void PowerOff()
        {
        }

        public bool OverrideScanEvent()
        {
            return false;
        }

        public IPrinterService GetPrinterService()
        {
            return this;
        }

        public Task<bool> PrintAsync(List<LSRetail.Omni.Domain.DataModel.Base.Printer.ReceiptLine> lines)
        {
            lines.ForEach(line => Device.Print("TEXT " + line.Line));
            return Task.FromResult(true);
        }

        public Task<bool> PrintAsync(Bitmap bitmap, BitmapType bitmapType)
        {
            Device.Print($"IMAGE {bitmap.Width}x{bitmap.Height}");
            return Task.FromResult(true);
        }

        public Task<bool> LineFeed()
        {
            Device.Print("FEED 1");
            return Task.FromResult(true);
        }
    }

    // The PAX payment app on this device: connected while it is installed; requests go out as intents to it.
    public class PaxTerminal : Terminal, IPIS
    {
        public const string Package = "com.pax.payment";

        public PaxTerminal() : base(ExternalAccessoryType.PAX)
        {
        }

        public override Task InitAsync()
        {
            SetStatus(Host.InstalledApps.Contains(Package) ? ConnectionStatus.Connected : ConnectionStatus.NotConnected);
            return Task.CompletedTask;
        }

        public object GetPurchaseInitiationService(PurchaseRequest request, string packageName, string returnTarget)
        {
            return ToPaxApp(TransactionType.Purchase, request, packageName, returnTarget);
        }

        public object GetRefundInitiationService(RefundRequest request, string packageName, string returnTarget)
        {
            return ToPaxApp(TransactionType.Refund, request, packageName, returnTarget);
        }

        public object GetVoidInitiationService(VoidRequest request, string packageName, string returnTarget)
        {
            return ToPaxApp(TransactionType.Void, request, packageName, returnTarget);
        }

        // The PAX app answers with its last approved transaction.
        public object GetLastTransaction(string packageName, string returnTarget)
        {
            return ToPaxApp(TransactionType.Unknown, null, packageName, returnTarget);
        }

        private static Intent ToPaxApp(TransactionType transactionType, Request request, string packageName, string returnTarget)
        {
            return new Intent(Package + ".PIS").SetPackage(Package)
                .PutExtra("type", transactionType.ToString())
                .PutExtra("request", JsonConvert.SerializeObject(request))
                .PutExtra("returnPackage", packageName)
                .PutExtra("returnTarget", returnTarget);
        }

        // The PAX app's answer, or null for an intent that is none.
        public TransactionResponse ProcessResponse(AndroidResponse response)
        {
            var json = response.Intent?.GetStringExtra("response");
            var transaction = json == null ? null : JsonConvert.DeserializeObject<TransactionResponse>(json);
            log?.Debug($"{type}: answer {transaction?.TransactionType} {transaction?.EftMessage}");
            return transaction;
        }
    }

    // Plays the PAX app's part for the host: Answer(request intent the app sent out, approve) is the intent the PAX app
    // sends back (ACTION_VIEW to the return target's scheme), echoing the request's amount, currency and ids.
    public static class PaxApp
    {
        public static Intent Answer(Intent request, bool approve)
        {
            var device = Devices.Terminal("PAX");
            var transactionType = Enum.Parse<TransactionType>(request.GetStringExtra("type"));
            var last = transactionType == TransactionType.Unknown && device.Variables.TryGetValue("last", out var json)
                ? JsonConvert.DeserializeObject<TransactionResponse>(json) : null;
            // A void request holds every field a request can have; a last-transaction request with no last one is declined.
            var echoed = JsonConvert.DeserializeObject<VoidRequest>(request.GetStringExtra("request")) ?? new VoidRequest();
            approve = approve && transactionType != TransactionType.Unknown;
            var response = last ?? Transactions.Build(transactionType == TransactionType.Unknown ? TransactionType.Purchase : transactionType, echoed,
                echoed.AmountBreakdown, approve ? AuthorizationStatus.Approved : AuthorizationStatus.Declined, approve ? "APPROVED" : "DECLINED", "PAX", 32, "");
            if (approve)
            {
                device.Variables["last"] = JsonConvert.SerializeObject(response);
            }
            return new Intent(Intent.ActionView, Android.Net.Uri.Parse(request.GetStringExtra("returnTarget") + "://pis"))
                .PutExtra("response", JsonConvert.SerializeObject(response));
        }
    }

    // NETS, Valitor and Adyen terminals: a TCP connection to the address and port their settings give. This stand-in
    // does not speak their protocols, so a transaction gets no answer.
    public class NetworkTerminal : Terminal, IPED
    {
        private TcpClient client;

        public NetworkTerminal(ExternalAccessoryType type) : base(type)
        {
        }

        // It never gets far enough to report progress.
        public event Action<string> ProgressUpdate
        {
            add { }
            remove { }
        }

        private string HostName => settings.Value(type == ExternalAccessoryType.ADYEN_CLOUD ? HOST_ADDRESS : IP_ADDRESS);
        private string Address => HostName + ":" + settings.Value(MAIN_PORT);

        public override async Task InitAsync()
        {
            client = new TcpClient();
            try
            {
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(int.Parse(settings.Value(TIMEOUT)))))
                {
                    await client.ConnectAsync(HostName, int.Parse(settings.Value(MAIN_PORT)), timeout.Token);
                }
                SetStatus(ConnectionStatus.Connected);
            }
            catch (Exception e)
            {
                log?.Error($"{type}: no connection to {Address}", e);
                client.Dispose();
                client = null;
                SetStatus(ConnectionStatus.NotConnected);
            }
        }

        public override Task TerminateAsync()
        {
            client?.Dispose();
            client = null;
            return base.TerminateAsync();
        }

        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest request)
        {
            return NoAnswer();
        }

        public Task<TransactionResponse> RefundAsync(RefundRequest request)
        {
            return NoAnswer();
        }

        public Task<TransactionResponse> VoidAsync(VoidRequest request)
        {
            return NoAnswer();
        }

        private Task<TransactionResponse> NoAnswer()
        {
            throw new EAException(ErrorCode.ConnectionInterupted, $"{type}: no answer from {Address}");
        }
    }

    // NETS registers with its terminal (pairing): once the terminal answers at its address it shows a code, confirmed
    // at once here as on SIMULATED. The registration is kept on the host's "NETS" device.
    public class NetsTerminal : NetworkTerminal, IPairOnTerminal
    {
        public NetsTerminal() : base(ExternalAccessoryType.NETS)
        {
        }

        public event Action<string> PairingCodeCreated;

        public async Task<bool> PairDeviceAsync()
        {
            await InitAsync();
            var answered = status == ConnectionStatus.Connected;
            await TerminateAsync();
            if (answered)
            {
                var code = new Random().Next(100000, 1000000).ToString();
                PairingCodeCreated?.Invoke(code);
                Devices.Terminal("NETS").Variables["paired"] = code;
            }
            return answered;
        }

        public Task<bool> UnpairDeviceAsync()
        {
            return Task.FromResult(Devices.Terminal("NETS").Variables.Remove("paired"));
        }
    }

    // A transaction's response with its merchant and customer receipts.
    internal static class Transactions
    {
        public static TransactionResponse Build(TransactionType transactionType, Request request, AmountBreakdown amounts,
            AuthorizationStatus result, string message, string header, int width, string userField)
        {
            amounts = amounts ?? request.AmountBreakdown ?? new AmountBreakdown();
            var approved = result == AuthorizationStatus.Approved;
            var response = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = request.TransactionId,
                    EFTTransactionId = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(),
                    TransactionDateTime = DateTime.Now.ToString("s")
                },
                CardDetails = new CardDetails { CardNumber = "************0119", CardIssuer = "VISA", CardExpiryDate = "12/29" },
                TransactionType = transactionType,
                TenderType = request.TenderType == TenderType.Unknown ? TenderType.Credit : request.TenderType,
                VerificationMethod = approved ? EFTVerificationMethod.OfflinePIN : EFTVerificationMethod.None,
                AmountBreakdown = amounts,
                ResultCode = approved ? ResultCode.Success : ResultCode.Error,
                AuthorizationStatus = result,
                EftMessage = message
            };
            response.MerchantReceipt = ReceiptOf(ReceiptType.Merchant, response, header, width, userField);
            response.CustomerReceipt = ReceiptOf(ReceiptType.Customer, response, header, width, userField);
            return response;
        }

        private static Receipt ReceiptOf(ReceiptType receiptType, TransactionResponse response, string header, int width, string userField)
        {
            string Columns(string left, string right) => left + right.PadLeft(Math.Max(1, width - left.Length));
            ReceiptLine Line(string text, TextSize size = TextSize.MEDIUM, TextWeight weight = TextWeight.NORMAL) =>
                new ReceiptLine { Line = text, TextSize = size, TextWeight = weight };

            var receipt = new Receipt { ReceiptType = receiptType, Mandatory = receiptType == ReceiptType.Merchant };
            receipt.Lines.Add(Line(header, TextSize.LARGE, TextWeight.BOLD));
            receipt.Lines.Add(Line(response.Ids.TransactionDateTime.Replace('T', ' ')));
            receipt.Lines.Add(Line(response.TransactionType.ToString().ToUpperInvariant(), TextSize.LARGE, TextWeight.BOLD));
            receipt.Lines.Add(Line(Columns(response.CardDetails.CardIssuer, response.CardDetails.CardNumber)));
            receipt.Lines.Add(Line(Columns("TOTAL", $"{response.AmountBreakdown.CurrencyCode} {response.AmountBreakdown.TotalAmount.ToString("0.00", CultureInfo.InvariantCulture)}"), TextSize.MEDIUM, TextWeight.BOLD));
            receipt.Lines.Add(Line(response.EftMessage, TextSize.MEDIUM, TextWeight.BOLD));
            receipt.Lines.Add(Line(Columns("EFT ID", response.Ids.EFTTransactionId)));
            if (!string.IsNullOrEmpty(userField))
            {
                receipt.Lines.Add(Line(userField));
            }
            receipt.Lines.Add(Line(receiptType == ReceiptType.Merchant ? "MERCHANT COPY" : "CUSTOMER COPY"));
            return receipt;
        }
    }
}

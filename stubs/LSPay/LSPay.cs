// Stand-in for the LS Pay payment SDK's API (LSPay.*): the types and members the app calls. The EFT data is built
// on part 005's NavObjects types; the terminals behind the interfaces are in Terminals.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Domain.DataModel.AppShell.NavObjects;

namespace LSPay
{
    public class EAException : Exception
    {
        public enum EAErrorCode
        {
            NotConnected,
            ConnectionInterupted,
            SessionAlreadyOpen,
            InvalidSetting
        }

        public EAException(EAErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public EAErrorCode ErrorCode { get; }
    }
}

namespace LSPay.Domain
{
    // Where the SDK writes its own log lines.
    public interface ILogService
    {
        void Debug(string message);
        void Error(string message, Exception exception);
    }
}

namespace LSPay.Domain.ExternalAccessoryManagement
{
    public enum ExternalAccessoryType
    {
        NotSpecified,
        NONE = NotSpecified,
        None = NotSpecified,
        SIMULATED,
        PAX,
        NETS,
        VALITOR,
        ADYEN_CLOUD,
        ADYEN_LOCAL,
        SWIPE_ONLY
    }

    public enum ConnectionStatus
    {
        Connected,
        CONNECTION_OK = Connected,
        NotConnected,
        Disconnected
    }

    public enum SettingType
    {
        IP_ADDRESS, Address = IP_ADDRESS,
        MAIN_PORT, DefaultPort = MAIN_PORT,
        SECONDARY_PORT, SecondaryPort = SECONDARY_PORT,
        TIMEOUT, Timeout = TIMEOUT,
        USE_ENCRYPTION,
        MERCHANT_ID, MerchantId = MERCHANT_ID,
        TERMINAL_ID, TerminalId = TERMINAL_ID,
        RECEIPT_LINE_WIDTH, ReceiptLineWidth = RECEIPT_LINE_WIDTH,
        USER_FIELD_ON_RECEIPT, UserFieldOnReceipt = USER_FIELD_ON_RECEIPT,
        SOFTWARE_VERSION, SoftwareVersion = SOFTWARE_VERSION,
        SOFTWARE_NAME, SoftwareName = SOFTWARE_NAME,
        SOFTWARE_MANUFACTURER, SoftwareManufacturer = SOFTWARE_MANUFACTURER,
        SERIAL_NUMBER, SerialNumber = SERIAL_NUMBER,
        PASSWORD, Password = PASSWORD,
        HOST_ADDRESS, HostAddress = HOST_ADDRESS,
        ENVIRONMENT, Environment = ENVIRONMENT,
        API_KEY, ApiKey = API_KEY,
        SALE_ID, SaleId = SALE_ID,
        CONNECTION, Connection = CONNECTION,
        KEY_IDENTIFIER, KeyIdentifier = KEY_IDENTIFIER,
        VERSION, Version = VERSION
    }

    public enum BarcodeType
    {
        EAN13,
        QRCode
    }

    public enum BitmapType
    {
        Default
    }

    public class Setting
    {
        public SettingType Key { get; set; }
        public object Value { get; set; }
        public bool SensitiveData { get; set; }
    }

    public interface ISettingsService
    {
        List<Setting> GetAllSettings();
        void UpdateValue(SettingType key, object value);
    }

    public interface IEAManagement
    {
        event Action<ConnectionStatus> ConnectionStatusChanged;
        Task InitAsync();
        Task TerminateAsync();
        Task<ConnectionStatus> GetConnectionStatusAsync();
        ISettingsService GetSettingsService();
        void SetLogService(LSPay.Domain.ILogService logService);
        LSPay.Domain.EFT.IEFT GetEFT();
    }

    public interface IPair
    {
        Task<bool> UnpairDeviceAsync();
    }

    public interface IPairOnTerminal : IPair
    {
        event Action<string> PairingCodeCreated;
        Task<bool> PairDeviceAsync();
    }

    public interface IBarcodeReader
    {
        IBarcodeReaderService GetBarcodeReaderService();
    }

    public interface IBarcodeReaderService
    {
        event Action<string, BarcodeType> BarcodeRead;
        void PowerOn();
        void PowerOff();
        bool OverrideScanEvent();
    }

    public interface IPrinter
    {
        IPrinterService GetPrinterService();
    }

    public interface IPrinterService
    {
    }

    public interface IReceiptPrinting : IPrinterService
    {
        Task<bool> PrintAsync(List<LSRetail.Omni.Domain.DataModel.Base.Printer.ReceiptLine> lines);
    }

    public interface IBitmapPrinting : IPrinterService
    {
        Task<bool> PrintAsync(Bitmap bitmap, BitmapType type);
    }

    public interface ILineFeedPrinting : IPrinterService
    {
        Task<bool> LineFeed();
    }

    public interface IPrinterFontHandle : IPrinterService
    {
        void SetAbsolutePath(string path);
    }
}

namespace LSPay.Domain.EFT
{
    public interface IEFT
    {
    }

    public interface IPED : IEFT
    {
        event Action<string> ProgressUpdate;
        Task<TransactionResponse> PurchaseAsync(PurchaseRequest request);
        Task<TransactionResponse> RefundAsync(RefundRequest request);
        Task<TransactionResponse> VoidAsync(VoidRequest request);
    }

    public interface ISession
    {
        Task StartSessionAsync(string sessionId);
        Task FinishSessionAsync();
    }

    public interface IGetTransaction
    {
        // An empty EFTTransactionId asks for the last transaction.
        Task<TransactionResponse> GetTransactionAsync(TransactionIdentification ids);
    }

    public interface ICancel
    {
        Task CancelAsync();
    }

    // Payment done by another app: the Get... methods answer the Intent to start it, ProcessResponse reads its answer.
    public interface IPIS : IEFT
    {
        object GetPurchaseInitiationService(PurchaseRequest request, string packageName, string returnTarget);
        object GetRefundInitiationService(RefundRequest request, string packageName, string returnTarget);
        object GetVoidInitiationService(VoidRequest request, string packageName, string returnTarget);
        object GetLastTransaction(string packageName, string returnTarget);
        TransactionResponse ProcessResponse(AndroidResponse response);
    }

    public class AndroidResponse
    {
        public Context Context { get; set; }
        public Intent Intent { get; set; }
    }

    public class AmountBreakdown
    {
        public decimal TotalAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal CashbackAmount { get; set; }
        public decimal SurchargeAmount { get; set; }
        public decimal TipAmount { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class Request
    {
        public string TransactionId { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public TenderType TenderType { get; set; }
    }

    public class PurchaseRequest : Request
    {
    }

    public class RefundRequest : Request
    {
    }

    public class VoidRequest : Request
    {
        public TransactionIdentification OriginalIds { get; set; } = new TransactionIdentification();
    }

    public class Receipt
    {
        public ReceiptType ReceiptType { get; set; }
        public bool Mandatory { get; set; }
        public List<ReceiptLine> Lines { get; set; } = new List<ReceiptLine>();
    }

    public class TransactionResponse
    {
        public TransactionIdentification Ids { get; set; } = new TransactionIdentification();
        public CardDetails CardDetails { get; set; } = new CardDetails();
        public Signature CustomerSignature { get; set; } = new Signature();
        public TransactionType TransactionType { get; set; }
        public TenderType TenderType { get; set; }
        public Receipt MerchantReceipt { get; set; }
        public Receipt CustomerReceipt { get; set; }
        public EFTVerificationMethod VerificationMethod { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public ResultCode ResultCode { get; set; }
        public AuthorizationStatus AuthorizationStatus { get; set; }
        public string Token { get; set; }
        public string EftMessage { get; set; }
    }
}

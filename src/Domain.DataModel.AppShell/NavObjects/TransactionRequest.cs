
/*
 * Request and response envelopes for device traffic, with EFT transaction forms built on them.
 * BaseRequest and BaseResponse carry the same routing fields (device, command, host, client,
 * message) plus an untyped Data payload. The EFT subclasses add amounts, identifiers, card data
 * and results. EFTTransactionResponse can be built from an LSPay.Domain.EFT.TransactionResponse by
 * copying each nested part into this model's own types, with receipts going through Receipt's
 * copying constructor.
 */
namespace Domain.DataModel.AppShell.NavObjects
{
    public class BaseRequest
    {
        public string DeviceID { get; set; }
        public DeviceTypes DeviceType { get; set; }
        public object Data { get; set; }
        public string Command { get; set; }
        public bool Https { get; set; }
        public string Host { get; set; }
        public string ClientID { get; set; }
        public string Message { get; set; }
        public BaseRequest() { }
    }
    public class EFTTransactionRequest : BaseRequest
    {
        public AmountBreakdown AmountBreakdown { get; set; }
        public TransactionIdentification OriginalTransactionIds { get; set; }
        public CardDetails CardDetails { get; set; }
        public TransactionDetails TransactionDetails { get; set; }
        public TransactionType TransactionType { get; set; }
        public TenderType TenderType { get; set; }
        public bool ManualEntry { get; set; }
        public string Token { get; set; }
        public string TransactionId { get; set; }
        public bool AskGratuity { get; set; }
        public string QRCode { get; set; }
        public string CardExpiryDate { get; set; }
        public string MaskedCardNumber { get; set; }
        public EFTTransactionRequest() { }
    }
    public class BaseResponse
    {
        public string DeviceID { get; set; }
        public DeviceTypes DeviceType { get; set; }
        public object Data { get; set; }
        public string Command { get; set; }
        public bool Https { get; set; }
        public string Host { get; set; }
        public string ClientID { get; set; }
        public string Message { get; set; }
        public BaseResponse() { }
    }
    public class EFTTransactionResponse : BaseResponse
    {
        public TransactionIdentification IDs { get; set; }
        public CardDetails CardDetails { get; set; }
        public Signature CustomerSignature { get; set; }
        public TransactionType TransactionType { get; set; }
        public TenderType TenderType { get; set; }
        public Receipt MerchantReceipt { get; set; }
        public Receipt CustomerReceipt { get; set; }
        public EFTVerificationMethod VerificationMethod { get; set; }
        /// <summary>
        /// Starts as Error rather than the enum default Success, so a response that is never filled
        /// in does not report success.
        /// </summary>
        public ResultCode ResultCode { get; set; } = ResultCode.Error;
        public AmountBreakdown AmountBreakdown { get; set; }
        /// <summary>
        /// Starts as None rather than the enum default Approved, so an unfilled response is not
        /// read as approved.
        /// </summary>
        public AuthorizationStatus AuthorizationStatus { get; set; } = AuthorizationStatus.None;
        public string Token { get; set; }
        public SessionResponse SessionResponse { get; set; }
        public LineItemResult LineItemResult { get; set; }
        public ReportResponse ReportResponse { get; set; }

        public EFTTransactionResponse() { }

        /// <summary>
        /// Reads response.Ids, CardDetails, CustomerSignature, both receipts and AmountBreakdown
        /// with no null checks, so each must be set or a NullReferenceException follows. The base
        /// routing fields, SessionResponse, LineItemResult and ReportResponse are not copied. These
        /// stay null, Success (0), Error (0) and null.
        /// </summary>
        public EFTTransactionResponse(LSPay.Domain.EFT.TransactionResponse response)
        {
            // Builds new objects of this namespace's types field by field, because the LSPay types
            // are distinct classes.
            IDs = new TransactionIdentification
            {
                AdditionalId = response.Ids.AdditionalId,
                BatchNumber = response.Ids.BatchNumber,
                EFTTransactionId = response.Ids.EFTTransactionId,
                TransactionDateTime = response.Ids.TransactionDateTime,
                TransactionId = response.Ids.TransactionId
            };
            CardDetails = new CardDetails
            {
                CardExpiryDate = response.CardDetails.CardExpiryDate,
                CardIssuer = response.CardDetails.CardIssuer,
                CardNumber = response.CardDetails.CardNumber
            };
            CustomerSignature = new Signature
            {
                MimeType = response.CustomerSignature.MimeType,
                SignatureData = response.CustomerSignature.SignatureData
            };
            // Enum values are assigned directly, which compiles only because the LSPay properties
            // use these same enum types.
            TransactionType = response.TransactionType;
            TenderType = response.TenderType;
            // Each receipt's lines are renumbered 0, 1, 2 and onward in source order.
            MerchantReceipt = new Receipt(response.MerchantReceipt);
            CustomerReceipt = new Receipt(response.CustomerReceipt);
            VerificationMethod = response.VerificationMethod;
            AmountBreakdown = new AmountBreakdown
            {
                CashbackAmount = response.AmountBreakdown.CashbackAmount,
                CurrencyCode = response.AmountBreakdown.CurrencyCode,
                SurchargeAmount = response.AmountBreakdown.SurchargeAmount,
                TaxAmount = response.AmountBreakdown.TaxAmount,
                TipAmount = response.AmountBreakdown.TipAmount,
                TotalAmount = response.AmountBreakdown.TotalAmount
            };
            ResultCode = response.ResultCode;
            AuthorizationStatus = response.AuthorizationStatus;
            Token = response.Token;
        }
    }
}

/*
 * Plain data carriers for EFT payment traffic: device settings, transaction identifiers, card and
 * signature data, printable receipts, report results, and a request that can hold the response
 * that answers it. Receipt is the only type with logic. Its copying constructor turns an
 * LSPay.Domain.EFT receipt into this model and renumbers the lines into a dictionary keyed from
 * zero. ReportResponse starts with an empty Receipt, so its Receipt field is non-null until
 * replaced.
 */
using System;
using System.Collections.Generic;

namespace Domain.DataModel.AppShell.NavObjects
{
    public class Setting
    {
        public object Value;
        public SettingType Key;
        public string Description;
        public DataType Type;
        public object DefaultValue;
        public bool Required;
        public Setting() { }
    }
    public class TransactionIdentification
    {
        public string TransactionId { get; set; }
        public string EFTTransactionId { get; set; }
        public string TransactionDateTime { get; set; }
        public string AdditionalId { get; set; }
        public string BatchNumber { get; set; }

        public TransactionIdentification() { }
    }
    public class CardDetails
    {
        public string CardNumber { get; set; }
        public string CardExpiryDate { get; set; }
        public string CardIssuer { get; set; }
        public CardDetails() { }
    }
    public class Signature
    {
        public string SignatureData;
        public string MimeType;
        public Signature() { }
    }
    public class Receipt
    {
        public bool Mandatory { get; set; }
        public ReceiptType Type{ get; set; }
        /// <summary>
        /// Keys are line positions. Dictionary enumeration order is not guaranteed, so sorting the
        /// keys is what restores print order.
        /// </summary>
        public Dictionary<int, ReceiptLine> Lines = new Dictionary<int, ReceiptLine>();
        public Receipt() { }

        /// <summary>
        /// Copies the type and the mandatory flag, then each source line in enumeration order. The
        /// members of receipt are read directly, so receipt must not be null.
        /// </summary>
        public Receipt(LSPay.Domain.EFT.Receipt receipt)
        {
            Lines = new Dictionary<int, ReceiptLine>();
            Type = receipt.ReceiptType;
            Mandatory = receipt.Mandatory;
            foreach(var line in receipt.Lines)
            {
                // Keys.Count taken before the add is the next free index, so three source lines
                // get keys 0, 1 and 2, each with its text, size and weight copied.
                Lines.Add(Lines.Keys.Count, new ReceiptLine
                {
                    Line = line.Line,
                    TextSize = line.TextSize,
                    TextWeight = line.TextWeight
                });
            }
        }
    }
    public class ReceiptLine
    {
        public string Line;
        public TextSize TextSize;
        public TextWeight TextWeight;
        public ReceiptLine() { }
    }
    public class ReportResponse
    {
        public ResultCode ResultCode { get; set; }
        public string Message { get; set; }
        public Receipt Receipt = new Receipt();
        public ReportResponse() { }
    }
    public class EFTRequest
    {
        public RequestType RequestType { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public TenderType TenderType { get; set; }
        public string TransactionID { get; set; }
        /// <summary>
        /// Lets a request object also carry the EFTResponse that answers it.
        /// </summary>
        public EFTResponse Response { get; set; }
        public string CustomData { get; set; }
        public EFTRequest() { }

    }
    public class EFTResponse
    {
        public int Result { get; set; }
        public string Message { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public string AuthorizationCode { get; set; }
        public string ResultCode { get; set; }
        public AuthorizationStatus AuthorizationStatus { get; set; }
        public TenderType TenderType { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string CardTypeName { get; set; }
        public string MerchantId { get; set; }
        public string BatchNo { get; set; }
        public string TransactionId { get; set; }
        public DateTime TransactionTime { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// Unlike Receipt, these receipts are plain text lines keyed by int, with no size or weight
        /// data.
        /// </summary>
        public Dictionary<int, string> MerchantReceipt { get; set; }
        public Dictionary<int, string> CustomerReceipt { get; set; }
        public EFTResponse() { }

    }
}

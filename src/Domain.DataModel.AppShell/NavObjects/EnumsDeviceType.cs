/*
 * Enumerations shared by the EFT and device data model: setting keys and their value types, device
 * kinds, verification methods, request, tender and transaction kinds, receipt text styles, and the
 * status and result codes that responses report. Members count up from zero. An alias takes its
 * target's value, and the member after it continues from there.
 */
using System;

namespace Domain.DataModel.AppShell.NavObjects
{
    public enum SettingType
    {
        IPAddress,
        MainPort,
        SecondaryPort,
        TimeoutValue,
        UseEncryption,
        MerchantID,
        ReceiptLineWidth,
        UserFieldOnReceipt
    }
    public enum DataType
    {
        String,
        Int,
        Bool,
        Decimal
    }
    public enum EFTVerificationMethod
    {
        None,
        Signature,
        OnlinePIN,
        OfflinePIN,
        OnlinePINAndSignature,
        OfflinePINAndSignature,
        Unknown,
        Mobile,
        VoiceAuthentication
    }
    public enum DeviceTypes
    {
        DallasKey,
        LineDisplay,
        Drawer,
        KeyLock,
        MSR,
        Printer,
        Scanner,
        Scale,
        ToneIndicator,
        SerialDevice,
        EFT,
        Forecourt,
        DualDisplay,
        /// <summary>
        /// None is last (13), so a default DeviceTypes value is DallasKey, not None.
        /// </summary>
        None
    }
    public enum LineItemResult
    {
        Error,
        Success
    }
    public enum SessionResponse
    {
        Success,
        /// <summary>
        /// Open equals Success, value 0, so StartingSessionUnsuccessful is 1 and an unset
        /// SessionResponse reads as both Success and Open.
        /// </summary>
        Open = Success,
        StartingSessionUnsuccessful,
        FinishSessionUnsuccessful,
        SessionAlreadyStarted,
        NoSessionStarted
    }
    public enum ReceiptType
    {
        Merchant,
        Customer,
        XReport,
        ZReport
    }
    public enum RequestType
    {
        Unknown,
        Purchase,
        Refund,
        Void,
        OfflinePurchase
    }
    public enum TenderType
    {
        Unknown,
        Credit,
        Debit,
        GiftCard,
        Cash,
        QR,
        Voucher,
        Installments
    }
    public enum TextSize
    {
        SMALL,
        MEDIUM,
        LARGE,
        BIG
    }
    public enum TextWeight
    {
        NORMAL,
        BOLD
    }
    public enum TransactionType
    {
        Unknown,
        Purchase,
        Refund,
        Void,
        PreAuth,
        FinalizePreAuth,
        UpdatePreAuth,
        CancelPreAuth,
        Subscription,
        Invoice
    }
    public enum AuthorizationStatus
    {
        Approved,
        /// <summary>
        /// Success shares Approved's value 0 and Failure shares Declined's value 1, so Cancelled is
        /// 2, UserRejected 3 and None 4, and comparisons cannot tell the paired names apart.
        /// </summary>
        Success = Approved,
        Declined,
        Failure = Declined,
        Cancelled,
        UserRejected,
        None
    }
    public enum ResultCode
    {
        /// <summary>
        /// Success is 0, so a default ResultCode reads as Success; EFTTransactionResponse starts
        /// from Error instead.
        /// </summary>
        Success,
        Error,
        InfoNeeded,
        SignNeed,
        VoiceNeed,
        CBConfNeed
    }
}

/*
 * Defines the abstract contract for an Android printer driver and a shared receipt-printing
 * routine on top of it. Subclasses supply connection handling and the primitive operations: text,
 * bitmap, barcode and line feed. PrintReceipt first validates the whole receipt, so a bad barcode
 * line throws BarcodeInvalidException before anything is printed. It then sends each line to the
 * matching primitive in order and stops at the first one that reports failure. Image lines are
 * base64 strings that are decoded to bitmaps through PrinterUtils.
 */
using Android.Graphics;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Devices.Printer.Base.Utils;


namespace Infrastructure.Devices.Printer.Base
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets instances be handed to Android Java APIs through Xamarin
    /// interop.
    /// </summary>
    public abstract class PrinterBase : Java.Lang.Object
    {

        /// <summary>
        /// By default a driver reports no connection type and no use of printer width; subclasses
        /// override these.
        /// </summary>
        public virtual PrinterConnectionTypes ConnectionType { get { return PrinterConnectionTypes.None; } }
        public virtual bool UsesPrinterWidth { get { return false; } }

        /// <summary>
        /// Each get builds a fresh empty list, so callers that change the returned list do not
        /// change any shared state.
        /// </summary>
        public virtual List<PrinterModels> PrinterModels { get { return new List<PrinterModels>(); } }
        public virtual List<PrinterLanguages> PrinterLanguages { get { return new List<PrinterLanguages>(); } }


        public abstract Task<bool> IsConnected();
        public abstract Task<bool> Connect(string connectionString);
        public abstract Task<bool> Disconnect();

        public abstract Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize);
        public abstract Task<bool> Print(string text);
        public abstract Task<bool> PrintBitmap(Bitmap bitmap);
        public abstract Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode);
        public abstract Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition);
        public abstract Task<bool> PrintLineFeed();




        /// <summary>
        /// Returns the result of the last primitive that ran. An empty receipt, or one where every
        /// line is skipped, returns false. The config argument reaches only the text Print
        /// overload.
        /// </summary>
        public virtual async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig config = null)
        {
            ValidateReceipt(receipt);

            var success = false;
            foreach (var line in receipt)
            {
                // Waits 10 ms before every line, so a 50-line receipt adds at least half a second.
                await Task.Delay(10);

                switch (line.LineType)
                {
                    case PrintLineType.Text:
                        success = await Print(config, line.Text, line.FontType, line.FontSize);
                        if (!success) { return false; }
                        break;
                    case PrintLineType.Barcode:
                        success = await PrintBarCode(line.Text, line.BarcodeType, line.Width, line.Height, line.BarcodePosition);
                        if (!success) { return false; }
                        break;
                    case PrintLineType.Image:
                        // Null, empty and "0" all mean there is no image, so the line is skipped
                        // and success keeps its previous value.
                        if (!string.IsNullOrEmpty(line.Base64Image) && line.Base64Image != "0")
                        {
                            Bitmap logo = PrinterUtils.ConvertBase64ToBitmap(line.Base64Image);
                            // Image data that cannot be decoded is skipped rather than treated as
                            // a failure.
                            if (logo != null)
                            {
                                success = await PrintBitmap(logo);
                                if (!success) { return false; }
                            }
                        }
                        break;
                    case PrintLineType.LineFeed:
                        success = await PrintLineFeed();
                        if (!success) { return false; }
                        break;

                    // Unhandled line types are ignored and do not change success.
                    default:
                        break;

                }
            }

            // For example, a Text line that succeeds followed by a skipped Image line returns
            // true, while a receipt holding only a skipped Image line returns false.
            return success;
        }

        /// <summary>
        /// Only Barcode lines are checked. Text and Image lines always pass. A null receipt throws
        /// from the foreach.
        /// </summary>
        protected virtual void ValidateReceipt(List<PrintLine> receipt)
        {
            foreach (var line in receipt)
            {
                switch (line.LineType)
                {
                    case PrintLineType.Barcode:
                        if (string.IsNullOrEmpty(line.Text))  { throw new BarcodeInvalidException(line.Text); }
                        if (!ValidateBarcodeType(line.BarcodeType)) { throw new BarcodeInvalidException(line.Text); }
                        break;
                    case PrintLineType.Text:
                        break;
                    case PrintLineType.Image:
                        break;
                }
            }
        }
        /// <summary>
        /// Acts as a whitelist of barcode symbologies. QrCode and any value not listed are
        /// rejected. Subclasses can override this method to accept more types.
        /// </summary>
        protected virtual bool ValidateBarcodeType(BarcodeSystem bcType)
        {
            switch (bcType)
            {
                case BarcodeSystem.Code128:
                case BarcodeSystem.Code128_2:
                case BarcodeSystem.Code128_3:
                case BarcodeSystem.Ean13:
                case BarcodeSystem.UpcA:
                case BarcodeSystem.Code39Normal:
                case BarcodeSystem.Code39Full:
                    return true;

                case BarcodeSystem.QrCode:
                    return false;

                default:
                    return false;
            }
        }
    }
}

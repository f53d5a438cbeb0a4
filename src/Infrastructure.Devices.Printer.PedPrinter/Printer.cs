/*
 * Sends receipt output to a payment-terminal printer reached through the accessory manager given
 * to the constructor. Text lines are not printed one by one: Print queues them in a buffer, and
 * PrintBuffer sends them together as one receipt job. Line feeds, bitmaps and barcodes flush the
 * buffer first, so queued text still comes out before them. Connect must run first, because it
 * fetches the printer service that every flush and print call uses.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Infrastructure.Devices.Printer.Base;
using Infrastructure.Devices.Printer.Base.Utils;
using LSPay.Domain.EFT;
using LSPay.Domain.ExternalAccessoryManagement;
using LSRetail.Omni.Domain.DataModel.Base;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using ZXing;

namespace Infrastructure.Devices.Printer.PedPrinter
{
    public class Printer : PrinterBase
    {
        /// <summary>
        /// Used only when it also implements IPrinter; otherwise Connect sets no service and every
        /// flush of queued lines returns false.
        /// </summary>
        private IEAManagement eaManagement;
        /// <summary>
        /// Queued receipt lines waiting for the next flush; null and empty both mean nothing is
        /// pending.
        /// </summary>
        private List<ReceiptLine> printBuffer;
        private IPrinterService printerService;

        public Printer(IEAManagement eaManagement)
        {
            this.eaManagement = eaManagement;
        }

        /// <summary>
        /// Reports success even when the accessory manager is not a printer, in which case
        /// printerService stays null. The connection string is used only as a font path, and only
        /// when the service supports font handling.
        /// </summary>
        public override async Task<bool> Connect(string connectionString)
        {
            if (eaManagement is IPrinter printer)
            {
                printerService = printer.GetPrinterService();
                if (printerService is IPrinterFontHandle fontHandle)
                {
                    fontHandle.SetAbsolutePath(connectionString);
                }
            }
            return true;
        }

        public override Task<bool> Disconnect()
        {
            return Task.FromResult(true);
        }

        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.PED;

        public override Task<bool> IsConnected()
        {
            return Task.FromResult(false);
        }

        public override Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            if (printBuffer == null)
            {
                printBuffer = new List<ReceiptLine>();
            }

            // Font type decides both weight and size, so a Bitmap font line is queued at ExtraBig
            // whatever size was asked for.
            printBuffer.Add(new ReceiptLine { Line = text, TextWeight = MapFontType(fontType), TextSize = MapFontSize(fontSize, fontType) });

            return Task.FromResult(true);
        }

        /// <summary>
        /// Flushes queued text first so the feed follows it. On an empty buffer the flush returns
        /// true and only the feed runs. Returns false if the flush fails or the service cannot feed
        /// lines.
        /// </summary>
        public override async Task<bool> PrintLineFeed()
        {
            if (await PrintBuffer())
            {
                if (printerService is ILineFeedPrinting lineFeedPrinter)
                {
                    return await lineFeedPrinter.LineFeed();
                }
            }
            return false;
        }

        public override Task<bool> Print(string text)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns false without printing if the flush fails or the service cannot print bitmaps.
        /// </summary>
        public override async Task<bool> PrintBitmap(Bitmap bitmap)
        {
            bool success = false;
            if (await PrintBuffer())
            {
                if (printerService is IBitmapPrinting bitmapPrinter)
                {
                    success = await bitmapPrinter.PrintAsync(bitmap, BitmapType.Default);
                }
            }
            return success;
        }

        public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
        {
            return Task.FromResult(true);
        }

        public override async Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition) 
        {
            try
            {
                MultiFormatWriter writer = new MultiFormatWriter();
                BarcodeFormat barcodeFormat;
                if (barcodeSystem == BarcodeSystem.Code128)
                {
                    barcodeFormat = BarcodeFormat.CODE_128;
                }
                else if (barcodeSystem == BarcodeSystem.Code39)
                {
                    barcodeFormat = BarcodeFormat.CODE_39;
                }
                else
                {
                    throw new BarcodeInvalidException(barcodeSystem.ToString());
                }
                // The barcode is always drawn at a fixed 400 by 50 size, and the width, height and
                // position arguments are not used.
                var bitMatrix = writer.encode(data, barcodeFormat, 400, 50);
                Bitmap bitmap = Bitmap.CreateBitmap(bitMatrix.Width, bitMatrix.Height, Bitmap.Config.Rgb565);
                // Copies the bit matrix pixel by pixel: set bits become black and clear bits
                // white.
                for (int x = 0; x < bitMatrix.Width; x++)
                {
                    for (int y = 0; y < bitMatrix.Height; y++)
                    {
                        bitmap.SetPixel(x, y, bitMatrix[x, y] ? Color.Black : Color.White);
                    }
                }
                
                return await PrintBitmap(bitmap); 
            }
            catch (WriterException) 
            {
                return false;
            }
        }

        public override async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            // Always passes true for allowDisconnect, then flushes whatever is still queued when
            // the base method returns.
            await base.PrintReceipt(receipt, true, printerConfig);
            return await PrintBuffer();
        }

        /// <summary>
        /// Returns true when nothing is queued. If the accessory manager is not a printer, the
        /// queue is kept and false is returned. Otherwise the queue is cleared after the attempt
        /// even when the service cannot print receipts, and it is also cleared before an exception
        /// is rethrown, so failed lines are never resent.
        /// </summary>
        private async Task<bool> PrintBuffer()
        {
            if(printBuffer == null || printBuffer.Count == 0)
            {
                return true;
            }
            bool ret = false;
            if (eaManagement is IPrinter)
            {
                try
                {
                    if (printerService is IReceiptPrinting receiptPrinter)
                    {
                        ret = await receiptPrinter.PrintAsync(printBuffer);
                    }
                    printBuffer = null;
                }
                catch (Exception)
                {
                    printBuffer = null;
                    throw;
                }
            }
            return ret;
        }

        private TextSize MapFontSize(FontSize fontSize, FontType fontType)
        {
            if(fontType == FontType.Bitmap)
            {
                return TextSize.ExtraBig;
            } 
            switch (fontSize)
            {
                case FontSize.Small:
                    return TextSize.Small;
                case FontSize.Normal:
                    return TextSize.Normal;
                case FontSize.Big:
                    return TextSize.Big;
            }
            // Any size not matched above falls back to Normal.
            return TextSize.Normal;
        }

        private TextWeight MapFontType(FontType fontType)
        {
            if(fontType == FontType.Bold)
            {
                return TextWeight.Bold;
            }
            return TextWeight.Normal;
        }
    }
}

/*
 * Drives an Epson ePOS2 printer from the shared printer abstraction by turning text, images and
 * line feeds into commands queued on the SDK printer object and sending them as one transaction
 * per receipt. PrintReceipt fills the buffer, checks the live status, sends it, then waits on a
 * TaskCompletionSource that only the SDK's OnPtrReceive callback completes. Connect asks the
 * printer for a setting whose answer arrives through OnGetPrinterSetting and sets the paper width.
 * GetPrintWidth reads that width when bitmaps are scaled, so it matters only if the setting
 * callback has run before an image is printed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Com.Epson.Epos2;
using Com.Epson.Epos2.Printer;
using Infrastructure.Devices.Printer.Base;
using LSRetail.Omni.Domain.DataModel.Base.Printer;

namespace Infrastructure.Devices.Printer.EpsonEpos
{
    /// <summary>
    /// Acts as its own receive and setting listener, so SDK callbacks land on the same instance
    /// that holds the pending print state.
    /// </summary>
    public abstract class EposPrinter : PrinterBase, Com.Epson.Epos2.Printer.IReceiveListener, Com.Epson.Epos2.Printer.IPrinterSettingListener
    {
        /// <summary>
        /// Kept so GetPrintWidth can pick a dot width per model after construction.
        /// </summary>
        private readonly PrinterModels printerModel;
        /// <summary>
        /// Replaced on each PrintReceipt and completed by OnPtrReceive; it is shared state, so two
        /// receipts printed at once would overwrite each other's pending result.
        /// </summary>
        private TaskCompletionSource<bool> tcs;
        protected Com.Epson.Epos2.Printer.Printer printer;
        /// <summary>
        /// Stays 0 until OnGetPrinterSetting records 58, 60 or 80, so every width choice that tests
        /// it takes its fallback branch until then.
        /// </summary>
        private int paperWidth;
        /// <summary>
        /// Set by PrintReceipt and read later by OnPtrReceive, which runs after the send completes.
        /// </summary>
        private bool disconnectAfterPrint;

        /// <summary>
        /// A new list is built on each read, so callers cannot change the advertised set.
        /// </summary>
        public override List<PrinterModels> PrinterModels =>
            new List<PrinterModels>()
            {
                Base.PrinterModels.TM70,
                Base.PrinterModels.T70II,
                Base.PrinterModels.TM88V,
                Base.PrinterModels.T88III,
                Base.PrinterModels.TM88VAFU,
                Base.PrinterModels.T88V,
                Base.PrinterModels.BSP_500,
                Base.PrinterModels.TM82,
                Base.PrinterModels.T83III,
                Base.PrinterModels.TM83,
                Base.PrinterModels.T82II,
                Base.PrinterModels.TM81,
                Base.PrinterModels.EU_M30,
                Base.PrinterModels.ECS_LT_201_ET,
                Base.PrinterModels.TM80,
                Base.PrinterModels.T88VI,
                Base.PrinterModels.TM_P60II,
                Base.PrinterModels.TM_P20II
            };

        public override List<PrinterLanguages> PrinterLanguages =>
            new List<PrinterLanguages>()
            {
                Base.PrinterLanguages.ENGLISH,
                Base.PrinterLanguages.JAPANESE,
                Base.PrinterLanguages.CHINESE_TRADITIONAL,
                Base.PrinterLanguages.CHINESE_SIMPLIFIED,
                Base.PrinterLanguages.KOREAN,
                Base.PrinterLanguages.MULTI_LINGUAL
            };

        /// <summary>
        /// The model and language are turned into SDK integer codes once, and the receive listener
        /// is registered here, so print results reach OnPtrReceive from the first send.
        /// </summary>
        protected EposPrinter(Context context, PrinterModels printerModel, PrinterLanguages printerLanguage)
        {
            this.printerModel = printerModel;
            printer = new Com.Epson.Epos2.Printer.Printer(PrinterModelToEposPrinter(printerModel), PrinterLanguageToEposPrinterLanguage(printerLanguage), context);
            printer.SetReceiveEventListener(this);
        }

        /// <summary>
        /// Maps to SDK model codes; TM_U220 and TM_U330 are handled here even though PrinterModels
        /// does not list them, and any other model falls back to the TM88V code.
        /// </summary>
        private int PrinterModelToEposPrinter(PrinterModels printerModel)
        {
            switch (printerModel)
            {
                case Base.PrinterModels.TM_P20II:
                    return 18;
                case Base.PrinterModels.TM_P60II:
                    return 17;
                case Base.PrinterModels.TM70:
                    return 0;
                case Base.PrinterModels.T70II:
                    return 1;
                case Base.PrinterModels.TM88V:
                    return 2;
                case Base.PrinterModels.T88III:
                    return 3;
                case Base.PrinterModels.TM88VAFU:
                    return 4;
                case Base.PrinterModels.T88V:
                    return 5;
                case Base.PrinterModels.T88VI:
                    return 20;
                case Base.PrinterModels.BSP_500:
                    return 6;
                case Base.PrinterModels.TM82:
                    return 7;
                case Base.PrinterModels.T82II:
                    return 10;
                case Base.PrinterModels.TM83:
                    return 9;
                case Base.PrinterModels.T83III:
                    return 8;
                case Base.PrinterModels.TM81:
                    return 11;
                case Base.PrinterModels.EU_M30:
                    return 19;
                case Base.PrinterModels.ECS_LT_201_ET:
                    return 12;
                case Base.PrinterModels.TM_U220:
                    return 15;
                case Base.PrinterModels.TM_U330:
                    return 16;
                case Base.PrinterModels.TM80:
                    return 13;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Any language outside the six listed maps to the same code as ENGLISH.
        /// </summary>
        private int PrinterLanguageToEposPrinterLanguage(PrinterLanguages printerLanguage)
        {
            switch (printerLanguage)
            {
                case Base.PrinterLanguages.ENGLISH:
                    return 0;
                case Base.PrinterLanguages.JAPANESE:
                    return 2;
                case Base.PrinterLanguages.KOREAN:
                    return 5;
                case Base.PrinterLanguages.MULTI_LINGUAL:
                    return 6;
                case Base.PrinterLanguages.CHINESE_SIMPLIFIED:
                    return 4;
                case Base.PrinterLanguages.CHINESE_TRADITIONAL:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The connection string is not read; the SDK object passed at construction is the one
        /// queried.
        /// </summary>
        public override Task<bool> Connect(string connectionString)
        {
            try
            {
                // The answer is not returned here but delivered to OnGetPrinterSetting, which
                // fills paperWidth.
                printer.GetPrinterSetting(5000, 0, this);
            }
            catch (Exception)
            {
            }
            // The result is false whether or not the request was issued, so callers cannot use it
            // to judge the connection.
            return Task.FromResult(false);
        }

        public override Task<bool> IsConnected()
        {
            return Task.FromResult(printer.Status.Connection == 1);
        }

        public override async Task<bool> Disconnect()
        {
            try
            {
                // The SDK disconnect runs on a pool thread, and any exception it throws becomes a
                // false result.
                await Task.Run(() =>
                               {
                                   printer.Disconnect();
                               });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            // Only queues text with a trailing newline; the config, font type and size are not
            // applied, and nothing prints until PrintReceipt sends the buffer.
            printer.AddText(text + "\n");
            return Task.FromResult(true);
        }

        public override Task<bool> Print(string text)
        {
            printer.AddText(text + "\n");
            return Task.FromResult(true);
        }

        public override Task<bool> PrintBitmap(Bitmap bitmap)
        {
            var printWidth = GetPrintWidth();
            // Keeps the aspect ratio with integer math, for example 800x600 at a width of 576
            // gives 600*576/800 = 432; a bitmap of width 0 throws a divide-by-zero error.
            var adjustedBitmapHeight = bitmap.Height * printWidth / bitmap.Width;

            // The scaled copy is queued at origin 0,0 with its full scaled size, so the whole
            // image is printed.
            printer.AddImage(
                Bitmap.CreateScaledBitmap(bitmap, printWidth, adjustedBitmapHeight, false), 0, 0,
                printWidth, adjustedBitmapHeight,
                -2, 
                -2, 
                -2, 
                -2d,
                -2);
            
            return Task.FromResult(true);
        }

        /// <summary>
        /// Does nothing and reports success.
        /// </summary>
        public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Queues no barcode and reports success, so the data is dropped.
        /// </summary>
        public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
        {
            return Task.FromResult(true);
        }

        public override Task<bool> PrintLineFeed()
        {
            // Queues two feed lines in the buffer; like the text methods it prints only when a
            // receipt is sent.
            printer.AddFeedLine(2);
            return Task.FromResult(true);
        }

        public override async Task<bool> PrintReceipt(List<PrintLine> receipt, bool allowDisconnect = true, PrinterConfig printerConfig = null)
        {
            // Saved for the callback, because the base call below is always given true.
            disconnectAfterPrint = allowDisconnect;
            // Clearing first drops commands left from an earlier, unsent job before the alignment
            // and the receipt lines are queued.
            printer.ClearCommandBuffer();
            printer.AddTextAlign(1);
            await base.PrintReceipt(receipt, true, printerConfig);
          
            printer.BeginTransaction();
            // Created before SendData so the callback always finds this receipt's source to
            // complete.
            tcs = new TaskCompletionSource<bool>();

            try
            {
                PrinterStatusInfo status = printer.Status;
                // Sends only when both status flags read 1; otherwise the transaction is closed
                // and false is returned without waiting.
                if (status.Connection == 1 && status.Online == 1)
                {
                    printer.AddCut(-2);
                    printer.SendData(-2);
                }
                else
                {
                    printer.EndTransaction();
                    return false;
                }
            }
            catch (Exception exception)
            {
                printer.EndTransaction();
                return false;
            }
            // Suspends until OnPtrReceive sets the result; if the callback never fires, this task
            // never completes.
            return await tcs.Task;
        }

        /// <summary>
        /// The printer parameter hides the field of the same name, so the calls below act on the
        /// instance the SDK passed in.
        /// </summary>
        public async void OnPtrReceive(Com.Epson.Epos2.Printer.Printer printer, int code, PrinterStatusInfo status, string printJobId)
        {
            printer.ClearCommandBuffer();
            try
            {
                if (code == 0)
                {
                    // Ending the transaction and the optional disconnect run on a pool thread, and
                    // the receipt's task is completed only after they finish, so a caller that
                    // resumes sees the printer already released.
                    await Task.Run(async () =>
                                   {
                                       printer.ClearCommandBuffer();
                                       printer.EndTransaction();

                                       if(disconnectAfterPrint)
                                            await Disconnect();
                                   });
                    // TrySetResult is used so a late or repeated callback does not throw on a
                    // source that is already complete.
                    tcs.TrySetResult(true);
                }
                else
                {
                    // Any nonzero result code closes the transaction and reports failure without
                    // disconnecting.
                    printer.EndTransaction();
                    tcs.TrySetResult(false);
                }
            }
            catch (Exception e)
            {
                tcs.TrySetResult(false);
            }       
        }

        /// <summary>
        /// Only a successful reply of type 0 is used; other types, failure codes and values other
        /// than 2, 3 and 6 leave paperWidth unchanged.
        /// </summary>
        public void OnGetPrinterSetting(int code, int type, int value)
        {
            if (code == 0)
            {
                if (type == 0)
                {
                    switch (value)
                    {
                        case 2:
                            paperWidth = 58;
                            break;
                        case 3:
                            paperWidth = 60;
                            break;
                        case 6:
                            paperWidth = 80;
                            break;
                    }
                }
            }
        }

        public void OnSetPrinterSetting(int code)
        {
        }

        /// <summary>
        /// Returns the dot width that PrintBitmap scales images to, chosen by model and, for some
        /// models, by the reported paper width.
        /// </summary>
        private int GetPrintWidth()
        {
            switch (printerModel)
            {
                case Base.PrinterModels.TM_P20II:
                    return 512;
                case Base.PrinterModels.TM_P60II:
                    return 576;
                case Base.PrinterModels.TM70:
                    return 402;//LAN
                case Base.PrinterModels.T70II:
                    // With paperWidth still 0 or 58, this falls to 420, and the same holds for the
                    // other tests that compare with 80.
                    return paperWidth == 80 ? 576 : 420; //LAN & BT (58mm = disconnects)
                case Base.PrinterModels.TM88V:
                    return 384;
                case Base.PrinterModels.T88III:
                    return paperWidth == 60 ? 432 : 420; //LAN(60mm) & BT (BT only 58mm but unstable)
                case Base.PrinterModels.TM88VAFU:
                    return 432;
                case Base.PrinterModels.T88V:
                case Base.PrinterModels.T88VI:
                    return 576;
                case Base.PrinterModels.BSP_500:
                    return paperWidth == 80 ? 576 : 420;
                case Base.PrinterModels.TM82:
                    return 576;
                case Base.PrinterModels.T82II:
                    return paperWidth == 80 ? 576 : 420; //LAN & (BT 58mm works but unstable)
                case Base.PrinterModels.TM83:
                    return 576;
                case Base.PrinterModels.T83III:
                    return paperWidth == 80 ? 576 : 416; //LAN(58mm fails attempt 2) & BT (58mm works but unstable)
                case Base.PrinterModels.TM81:
                case Base.PrinterModels.EU_M30:
                    return 576;
                case Base.PrinterModels.ECS_LT_201_ET:
                    return paperWidth == 80 ? 512 : 360; //BT + LAN tested
                case Base.PrinterModels.TM80:
                    // Three ways: 80 gives 576, 60 gives 384, and anything else, including the
                    // unset 0, gives 420.
                    return paperWidth == 80 ? 576 : paperWidth == 60 ? 384 : 420; //Tested 60mm works fine on LAN & BT / 80mm doesn't work on BT connection & fails on LAN first attempt
                default:
                    // Covers models with no case here, such as TM_U220 and TM_U330.
                    return 420;
            }
        }
    }
}

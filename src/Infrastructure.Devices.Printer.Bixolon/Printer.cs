/*
 * Drives a Bixolon printer over Bluetooth for the shared printer abstraction by turning the
 * library's asynchronous callbacks into awaitable tasks. Each operation that waits for the printer
 * replaces the single shared tcs field, issues a library call, and returns that task.
 * HandleMessage later completes it from the library's Handler messages. Only one pending operation
 * can be tracked at a time, because a newer call replaces the source that callbacks complete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Graphics;
using Android.OS;
using Com.Bixolon.Printer;
using Infrastructure.Devices.Printer.Base;
using Infrastructure.Devices.Printer.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Base;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Environment = System.Environment;

namespace Infrastructure.Devices.Printer.Bixolon
{
    public class Printer : PrinterBase, Handler.ICallback
    {
        private static String LINE_FEED = "\n";
        BixolonPrinter bixolonPrinter;

        /// <summary>
        /// Shared completion source for the operation in flight. It is replaced by most operations
        /// and completed only in HandleMessage.
        /// </summary>
        TaskCompletionSource<bool> tcs;

        public override PrinterConnectionTypes ConnectionType => PrinterConnectionTypes.Bluetooth;

        public Printer() : base()
        {
            // The Handler is built with this class as its callback, so the library's status
            // messages reach HandleMessage. Android binds that Handler to the constructing
            // thread's looper.
            bixolonPrinter = new BixolonPrinter(Android.App.Application.Context, new Handler(this), null);
        }

        public override async Task<bool> IsConnected()
        {
            tcs = new TaskCompletionSource<bool>();
            bixolonPrinter.GetStatus();
            try
            {
                // Any exception thrown while awaiting with the 3000 limit is swallowed below and
                // reported as not connected.
                return await tcs.Task.TimeoutAfter(3000);
            }
            catch (Exception)
            {
            }
            return false;
        }

        public override Task<bool> Connect(string connectionString)
        {
            // With no address given, the first bonded device whose name contains "SPP" is used.
            // The adapter checks throw synchronously before tcs is replaced.
            if (string.IsNullOrEmpty(connectionString))
            {
                var blueAdapter = BluetoothAdapter.DefaultAdapter;
                if (blueAdapter == null)
                {
                    throw new BluetoothException("No Bluetooth adapter found.");
                }
                if (!blueAdapter.IsEnabled)
                {
                    throw new BluetoothException("Bluetooth adapter is not enabled.");
                }

                var device = blueAdapter.BondedDevices.FirstOrDefault(x => x.Name != null && x.Name.Contains("SPP"));
                if (device == null)
                {
                    throw new BluetoothException("Named device not found.");
                }
                connectionString = device.Address;
            }

            // The source is created only after an address is settled, so a Bluetooth exception
            // leaves the previous operation's source in place.
            tcs = new TaskCompletionSource<bool>();
            bixolonPrinter.Connect(connectionString);
            return tcs.Task;
        }

        public override Task<bool> Disconnect()
        {
            tcs = new TaskCompletionSource<bool>();
            bixolonPrinter.Disconnect();
            return tcs.Task;
        }

        public override Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
        {
            tcs = new TaskCompletionSource<bool>();
            // The font type is OR-ed into attribute. CharacterA and the default case give 1,
            // CharacterB gives 1 | 16 = 17, and Courier leaves 0.
            int attribute = 0;
            int size = 0;

            
            switch(fontType)
            {
                case FontType.CharacterA:
                    attribute = attribute | 1;
                    break;
                case FontType.CharacterB:
                    attribute = attribute | 1;
                    attribute = attribute | 16;
                    break;
                case FontType.Courier:
                    attribute = attribute | 0;
                    break;
                default:
                    attribute = attribute | 1;
                    break;
            }

            // Only DoubleSize sets size, to 17; every other non-Normal size prints like Normal
            // with 0.
            if(fontSize != FontSize.Normal)
            {
                if(fontSize == FontSize.DoubleSize)
                {
                    size = size | 17;
                }
            }

            bixolonPrinter.PrintText(text + Environment.NewLine, 0, attribute, size, true);
            // Unlike the plain Print overload, the task is passed through TimeoutWithSuccessAfter
            // with 500 rather than returned as it is.
            return tcs.Task.TimeoutWithSuccessAfter(500);
        }

        public override Task<bool> Print(string text)
        {
            tcs = new TaskCompletionSource<bool>();
            // Uses attribute 1 and size 0, the same values the other overload gives CharacterA at
            // Normal size.
            bixolonPrinter.PrintText(text + LINE_FEED, 0, 1, 0, true);
            return tcs.Task;
        }

        public override Task<bool> PrintBitmap(Bitmap bitmap)
        {
            tcs = new TaskCompletionSource<bool>();
            bixolonPrinter.PrintBitmap(bitmap, 1, -1, 80, true);
            return tcs.Task;
        }

        public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
        {
            try
            {
                // The width argument is not passed on; -1 is sent instead. Any library failure
                // becomes a BitmapInvalidException, and no callback is awaited.
                bixolonPrinter.DefineNvImage(bitmap, -1, level, keyCode);
            }
            catch
            {
                throw new BitmapInvalidException("Could not Load Image.");
            }

            return Task.FromResult(true);
        }

        public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
        {
            // tcs is replaced before the switch, so even the unsupported types that throw below
            // leave a fresh, never-completed source behind.
            tcs = new TaskCompletionSource<bool>();
            int barcodeType = 0;
            string hydChar = "";

           
            switch (barcodeSystem)
            {
                case BarcodeSystem.Ean13:
                    barcodeType = 67;
                    break;
                case BarcodeSystem.Ean8:
                    barcodeType = 68;
                    break;
                case BarcodeSystem.UpcA:
                    barcodeType = 65;
                    break;
                case BarcodeSystem.UpcE:
                    barcodeType = 66;
                    break;
                case BarcodeSystem.Code39:
                    barcodeType = 69;
                    // Whatever width the caller asked for, Code39 always prints with a multiplier
                    // of 1.
                    width = 1; // 1-4 multiplier (bar width)
                    break;
                case BarcodeSystem.Code128:
                    barcodeType = 73;
                    break;
                case BarcodeSystem.Pdf417:
                    // PDF417 uses its own library call and returns early, skipping the 1D barcode
                    // path.
                    bixolonPrinter.PrintPdf417(data, 1, width, height, true);
                    bixolonPrinter.LineFeed(2, false); // optional
                    return tcs.Task;

                // Not supported by Bixolon
                case BarcodeSystem.Code93:
                case BarcodeSystem.Itf:
                    throw new BarcodeTypeNotSupportedException();

                default:
                    throw new BarcodeTypeNotSupportedException();
            }
            

            // hydChar is empty, so data is sent unchanged.
            bixolonPrinter.Print1dBarcode(hydChar + data, barcodeType, 1, width, height, characterPosition, true); 
            bixolonPrinter.LineFeed(2, false); // optional

            return tcs.Task;
        }

        protected override bool ValidateBarcodeType(BarcodeSystem bcType)
        {
            // Accepts everything the base accepts, plus Ean8, UpcE and Pdf417, which this printer
            // handles in PrintBarCode.
            return base.ValidateBarcodeType(bcType) || bcType == BarcodeSystem.Ean8 || bcType == BarcodeSystem.UpcE || bcType == BarcodeSystem.Pdf417;
        }

        public override Task<bool> PrintLineFeed()
        {
            // Reports success at once without touching tcs or waiting for a callback.
            bixolonPrinter.LineFeed(4, false); // optional
            return Task.FromResult(true);
        }

        public bool HandleMessage(Message message)
        {
            System.Console.WriteLine("HANDLE MESSAGE: {0}", message.What);
            // TrySetResult means a second message for an already completed source is ignored.
            // Codes not listed here leave the source pending.
            switch (message.What)
            {
                case 1:
                    // When What is 1, an Arg1 of 2 completes with true, 0 completes with false,
                    // and any other value is ignored.
                    switch (message.Arg1)
                    {
                        case 2:
                            tcs.TrySetResult(true);
                            break;
                        case 0:
                            tcs.TrySetResult(false);
                            break;
                    }
                    break;

                case 2:
                    // When What is 2, only an Arg1 of 2 completes the source; other values leave
                    // it waiting.
                    if (message.Arg1 == 2)
                    {
                        tcs.TrySetResult(true);
                    }
                    break;

                case 8:
                    tcs.TrySetResult(true);
                    break;

                case 13:
                    tcs.TrySetResult(false);
                    break;
            }
            // Returns true for every message, including ones it does not act on.
            return true;
        }

    }
}

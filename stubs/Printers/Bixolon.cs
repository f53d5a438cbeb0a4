// Stand-in for Bixolon's SPP printer SDK (Com.Bixolon.Printer) and the Bluetooth printer behind it: it prints to
// the paired device's paper and answers through the app's Handler (1 state, arg1 2 connected / 0 none;
// 2 status, arg1 2 ok; 8 write done; 13 no communication).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidHost;

namespace Com.Bixolon.Printer
{
    // The SDK itself; Zebra's ZQ110 SDK is the same with its own barcode numbers.
    public abstract class SppPrinter
    {
        private readonly Handler handler;
        private readonly Dictionary<int, string> symbologies;
        private Device device;

        internal SppPrinter(Handler handler, Dictionary<int, string> symbologies)
        {
            this.handler = handler;
            this.symbologies = symbologies;
        }

        public void Connect(string address)
        {
            device = Devices.Bluetooth(address);
            Answer(1, device == null ? 0 : 2);
        }

        public void Disconnect()
        {
            device = null;
            Answer(1, 0);
        }

        public void GetStatus() => Answer(device == null ? 13 : 2, 2);

        public void PrintText(string text, int alignment, int attribute, int size, bool getResponse) =>
            Print((size == 17 ? "TEXT(double) " : "TEXT ") + text.TrimEnd('\r', '\n'), getResponse);

        public void PrintBitmap(Bitmap bitmap, int alignment, int width, int level, bool getResponse) =>
            Print("IMAGE " + bitmap.Width + "x" + bitmap.Height, getResponse);

        // Stores a logo in the printer's memory: nothing reaches the paper.
        public void DefineNvImage(Bitmap bitmap, int width, int level, int keyCode)
        {
        }

        public void PrintPdf417(string data, int alignment, int width, int height, bool getResponse) =>
            Print("BARCODE PDF417 " + data, getResponse);

        public void Print1dBarcode(string data, int barcodeType, int alignment, int width, int height, int characterPosition, bool getResponse) =>
            Print("BARCODE " + symbologies[barcodeType] + " " + data, getResponse);

        public void LineFeed(int lines, bool getResponse) => Print("FEED " + lines, getResponse);

        private void Print(string line, bool getResponse)
        {
            if (device == null)
            {
                Answer(13, 0);
                return;
            }
            device.Print(line);
            if (getResponse)
            {
                Answer(8, 0);
            }
        }

        private void Answer(int what, int arg1) => handler.SendMessage(handler.ObtainMessage(what, arg1, 0));
    }

    public class BixolonPrinter : SppPrinter
    {
        public BixolonPrinter(Context context, Handler handler, Looper looper)
            : base(handler, new Dictionary<int, string> { { 65, "UPC-A" }, { 66, "UPC-E" }, { 67, "EAN13" }, { 68, "EAN8" }, { 69, "CODE39" }, { 73, "CODE128" } })
        {
        }
    }
}

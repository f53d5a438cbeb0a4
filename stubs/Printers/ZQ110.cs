// Stand-in for Zebra's ZQ110 SDK (Com.Zebra.Zq110): Bixolon's SPP printer SDK under Zebra's name, with Zebra's barcode numbers.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Com.Bixolon.Printer;

namespace Com.Zebra.Zq110
{
    public class ZQ110 : SppPrinter
    {
        public ZQ110(Context context, Handler handler, Looper looper)
            : base(handler, new Dictionary<int, string> { { 65, "CODE39" }, { 66, "CODE128" }, { 67, "EAN13" }, { 68, "EAN8" }, { 69, "CODABAR" }, { 73, "QR" } })
        {
        }
    }
}

// Stand-in for the ZXing.Net.Mobile camera scanner: it "sees" the code the host holds in front of the camera.
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        // What the camera sees (set by the host), or null.
        public static Result InFrontOfCamera { get; set; }

        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public static void Initialize(Android.App.Application application) { }

        // The held code when its format is one asked for; null (the user backed out) otherwise.
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var seen = InFrontOfCamera;
            if (seen == null) return Task.FromResult<Result>(null);
            bool oneD = (seen.BarcodeFormat & BarcodeFormat.All_1D) != 0;
            bool wanted = options.PossibleFormats.Contains(seen.BarcodeFormat) || (oneD && options.PossibleFormats.Contains(BarcodeFormat.All_1D));
            return Task.FromResult(wanted ? seen : null);
        }
    }
}

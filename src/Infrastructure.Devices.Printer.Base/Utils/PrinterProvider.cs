using System.Text.RegularExpressions;

using Android.Graphics;
using Android.Util;

namespace Infrastructure.Devices.Printer.Base.Utils
{
    public class PrinterUtils
    {
        public static Bitmap ConvertBase64ToBitmap(string base64String)
        {
            Match match = Regex.Match(base64String, @"data:(?<type>.+?);base64,(?<data>.+)");
            var logo = match.Groups["data"]?.Value;

            if (string.IsNullOrEmpty(logo))
                logo = base64String;

            byte[] imgBytes = Base64.Decode(logo, Base64Flags.Default);
            var png = BitmapFactory.DecodeByteArray(imgBytes, 0, imgBytes.Length);
            return png;
        }
    }
}

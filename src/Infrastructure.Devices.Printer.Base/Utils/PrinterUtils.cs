/*
 * Converts a base64 image string to an Android Bitmap. The input may be a data URI such as
 * "data:image/png;base64,AAAA", in which case only the part after the comma is decoded. If the
 * regex does not match, the data group is empty, so the whole input is decoded as plain base64.
 * BitmapFactory returns null when the bytes are not a recognised image, and
 * PrinterBase.PrintReceipt skips the line in that case.
 */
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
            var data = match.Groups["data"]?.Value;

            if (string.IsNullOrEmpty(data))
                data = base64String;

            byte[] imgBytes = Base64.Decode(data, Base64Flags.Default);
            return BitmapFactory.DecodeByteArray(imgBytes, 0, imgBytes.Length);
        }
    }
}

// Stand-in for Android.Graphics and Android.Util.Base64: a bitmap is a plain pixel buffer; BitmapFactory reads
// the size of a PNG or JPEG image (its pixels stay blank) and answers null for bytes that are no image.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static implicit operator int(Color color) => color.ToArgb;
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
            public static readonly Config Rgb565 = new Config();
        }

        private readonly int[] pixels;

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// The filter flag is ignored: each target pixel copies the nearest source pixel, at (x *
        /// srcWidth / dstWidth, y * srcHeight / dstHeight), and no pixels are blended as Android
        /// does when filtering is on.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var bitmap = new Bitmap(dstWidth, dstHeight);
            for (int y = 0; y < dstHeight; y++)
                for (int x = 0; x < dstWidth; x++)
                    bitmap.pixels[y * dstWidth + x] = src.GetPixel(x * src.Width / dstWidth, y * src.Height / dstHeight);
            return bitmap;
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * Width + x] = color;
        public int GetPixel(int x, int y) => pixels[y * Width + x];
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var size = PngSize(data, offset, length) ?? JpegSize(data, offset, length);
            return size == null ? null : Bitmap.CreateBitmap(size.Value.Width, size.Value.Height, Bitmap.Config.Argb8888);
        }

        private static int BigEndian(byte[] d, int i, int n)
        {
            int v = 0;
            for (int k = 0; k < n; k++) v = (v << 8) | d[i + k];
            return v;
        }

        private static (int Width, int Height)? PngSize(byte[] d, int o, int n)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (n < 24) return null;
            for (int i = 0; i < 8; i++) if (d[o + i] != signature[i]) return null;
            return (BigEndian(d, o + 16, 4), BigEndian(d, o + 20, 4));
        }

        private static (int Width, int Height)? JpegSize(byte[] d, int o, int n)
        {
            if (n < 4 || d[o] != 0xFF || d[o + 1] != 0xD8) return null;
            int i = o + 2;
            while (i + 9 < o + n && d[i] == 0xFF)
            {
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return (BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
                i += 2 + BigEndian(d, i + 2, 2);
            }
            return null;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Util
{
    [Flags]
    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        /// <summary>
        /// The flags are ignored. Bad input throws FormatException here, while Android throws
        /// IllegalArgumentException.
        /// </summary>
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }
}

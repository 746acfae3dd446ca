// Stand-in for Android.Graphics (Color, Format, PorterDuff, Bitmap/BitmapFactory through SkiaSharp)
// and Android.Graphics.Drawables.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int argb) { ToArgb_ = argb; }

        public Color(byte r, byte g, byte b, byte a)
        {
            ToArgb_ = (a << 24) | (r << 16) | (g << 8) | b;
        }

        private readonly int ToArgb_;

        public static Color Transparent => new Color(0);

        public byte A => (byte)(ToArgb_ >> 24);
        public byte R => (byte)(ToArgb_ >> 16);
        public byte G => (byte)(ToArgb_ >> 8);
        public byte B => (byte)ToArgb_;

        public bool Equals(Color other) => ToArgb_ == other.ToArgb_;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => ToArgb_;
        public override string ToString() => "#" + ((uint)ToArgb_).ToString("X8");
    }

    /// <summary>
    /// No members in this stub, unlike Android's Format.
    /// </summary>
    public enum Format
    {
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn = 5,
        }
    }

    /// <summary>A decoded image (a SkiaSharp bitmap).</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap bitmap) { Skia = bitmap; }

        internal SKBitmap Skia { get; }

        public int Width => Skia.Width;

        public int Height => Skia.Height;

        /// <summary>filter true smooths (linear sampling); false takes the nearest pixel.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // A width or height below 1 becomes 1 here, so no exception comes; Android throws for
            // sizes that are not positive.
            var info = new SKImageInfo(Math.Max(1, dstWidth), Math.Max(1, dstHeight), src.Skia.ColorType, src.Skia.AlphaType);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            return new Bitmap(src.Skia.Resize(info, sampling));
        }

        /// <summary>Encodes to the stream; quality 0-100 for JPEG and WEBP.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Skia.Encode(format.Skia, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        /// <summary>Frees the pixels at once; the bitmap must not be used afterwards.</summary>
        public void Recycle() => Skia.Dispose();

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat(SKEncodedImageFormat skia) { Skia = skia; }

            internal SKEncodedImageFormat Skia { get; }

            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are not an image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// An empty class here; Android's Drawable is abstract and has drawing, bounds and state
    /// members.
    /// </summary>
    public class Drawable : Java.Lang.Object
    {
    }
}

using Android.Graphics;
using System;
using System.IO;
using IxriLia.App.Interfaces;
using Xamarin.Forms;

namespace IxriLia.App.Droid
{
    public class ImageResizer : IImageResizer
    {
        /// <summary>
        /// Scales so the longer side becomes longestLength and the aspect ratio is kept. For
        /// example, 4000x3000 at 1000 gives ratio 0.25 and 1000x750, while 500x250 at 1000 gives
        /// ratio 2 and upscales to 1000x500.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, int longestLength)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            int width = originalImage.Width;
            int height = originalImage.Height;

            double widthRatio = (double)longestLength / width;
            double heightRatio = (double)longestLength / height;

            double ratio = Math.Min(widthRatio, heightRatio);

            // The casts truncate, so a side can come out one pixel short.
            int newWidth = (int)(width * ratio);
            int newHeight = (int)(height * ratio);

            return GetResizedImage(newWidth, newHeight, originalImage);
        }

        /// <summary>
        /// Stretches to exactly width by height, so the aspect ratio can change.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            return GetResizedImage(width, height, originalImage);
        }

        private static byte[] GetResizedImage(float width, float height, Bitmap originalImage)
        {
            Bitmap resizedBitmap = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // Output is always JPEG at quality 80, whatever the input format was.
                resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, ms);
                resizedBitmap.Recycle();
                originalImage.Recycle();
                return ms.ToArray();
            }
        }
    }
}

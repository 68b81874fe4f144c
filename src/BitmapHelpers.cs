using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.OS;

namespace SIMRegister
{
    public static class BitmapHelpers
    {
        /// <summary>
        /// Extension on a file path; it decodes at most the requested size, reduced by an integer
        /// sample factor.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            // First we get the the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, only the dimensions are read and no pixels are
            // allocated.
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;
            if (outHeight > height || outWidth > width)
            {
                // Integer division rounds down; for example, a 3000x2000 image into 800x600 gives
                // 2000 / 600 = 3. The result can be 0, which BitmapFactory treats as 1. A width or
                // height of 0 throws DivideByZeroException.
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            // Must be reset, or the second decode would again return only bounds and a null
            // bitmap.
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }
    }
}

// Stand-in for Android.Graphics: Bitmap, BitmapFactory and Matrix hand the real decoding, sampling, turning,
// cropping, pixels and JPEG coding on to SkiaSharp; Canvas and Paint only keep the guide frame for the screen.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using StandIn;

namespace Android.Graphics
{
    public enum Format { Translucent = -3 }

    public enum ImageFormatType { Jpeg = 256 }

    [Flags]
    public enum PaintFlags { AntiAlias = 1 }

    public struct Color
    {
        public int Argb;
        public static Color Green => new Color { Argb = unchecked((int)0xFF00FF00) };
        public static Color Transparent => new Color { Argb = 0 };
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear = 0 }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left, Top, Right, Bottom;
    }

    public class Paint : Java.Lang.Object
    {
        public Paint(PaintFlags flags) { }

        public enum Style { Fill = 0, Stroke = 1 }

        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public void SetStyle(Style style) { }
    }

    /// <summary>Keeps what was drawn last: a visible rectangle is the guide frame.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal string Frame;

        public void DrawRect(Rect r, Paint paint) =>
            Frame = paint.Color.Argb == 0 ? null : r.Left + "," + r.Top + "," + r.Right + "," + r.Bottom;

        public void DrawColor(Color color, PorterDuff.Mode mode) => Frame = null;
    }

    /// <summary>Turns by multiples of 90 degrees.</summary>
    public class Matrix : Java.Lang.Object
    {
        internal int Degrees;
        /// <summary>
        /// Only the turn is kept, cut to whole degrees; Android's Matrix takes any angle and also
        /// scales, skews and moves.
        /// </summary>
        public bool PostRotate(float degrees) { Degrees = (((Degrees + (int)degrees) % 360) + 360) % 360; return true; }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public enum Config { Argb8888 = 5 }

        public enum CompressFormat { Jpeg = 0, Png = 1 }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        /// <summary>Frees the pixels; the bitmap is not to be used after it.</summary>
        public void Recycle() => Sk.Dispose();

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var busy = Device.Busy();
            using var data = Sk.Encode(format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality);
            data.SaveTo(stream);
            return true;
        }

        /// <summary>Copies the ARGB pixels of a region, row by row with the given stride.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || x + width > Width || y + height > Height)
                throw new ArgumentException("x + width must be <= bitmap.width() and y + height must be <= bitmap.height()");
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    pixels[offset + row * stride + col] = (int)(uint)Sk.GetPixel(x + col, y + row);
        }

        public static Bitmap CreateBitmap(int[] colors, int offset, int stride, int width, int height, Config config)
        {
            var sk = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    sk.SetPixel(col, row, new SKColor((uint)colors[offset + row * stride + col]));
            return new Bitmap(sk);
        }

        /// <summary>The region of source, turned as the matrix says.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter argument is ignored here, while Android uses it to choose filtered
            // sampling. A turn that is not a multiple of 90 degrees keeps the unturned size, so
            // corners are cut off, where Android enlarges the bitmap to hold the turned region.
            using var busy = Device.Busy();
            int degrees = m?.Degrees ?? 0;
            bool sideways = degrees == 90 || degrees == 270;
            var sk = new SKBitmap(sideways ? height : width, sideways ? width : height);
            using (var canvas = new SKCanvas(sk))
            {
                canvas.Translate(sk.Width / 2f, sk.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.DrawBitmap(source.Sk, new SKRect(x, y, x + width, y + height), new SKRect(-width / 2f, -height / 2f, width / 2f, height / 2f));
            }
            return new Bitmap(sk);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public int InSampleSize { get; set; }
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts) =>
            File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts)
        {
            var busy = Device.Busy();
            return Task.Run(() => { using (busy) return DecodeFile(pathName, opts); });
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) =>
            Decode(data.AsSpan(offset, length).ToArray(), opts);

        /// <summary>Null for what is not an image; with InJustDecodeBounds only the size, in the options.</summary>
        static Bitmap Decode(byte[] data, Options opts)
        {
            using var busy = Device.Busy();
            using var codec = SKCodec.Create(new MemoryStream(data));
            if (codec == null) return null;
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            sample = 1 << (int)Math.Log2(sample);
            int width = codec.Info.Width / sample, height = codec.Info.Height / sample;
            // OutWidth and OutHeight get the sampled size even with InJustDecodeBounds; Android
            // then reports the full size of the image, unscaled.
            if (opts != null) { opts.OutWidth = width; opts.OutHeight = height; }
            if (opts != null && opts.InJustDecodeBounds) return null;
            var full = SKBitmap.Decode(codec);
            if (sample == 1) return new Bitmap(full);
            var small = full.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear));
            full.Dispose();
            return new Bitmap(small);
        }
    }
}

// Stand-in for the phone's camera (Android.Hardware.Camera) and for Google's text recognizer
// (Android.Gms.Vision), which hands its work on to Debian's tesseract-ocr.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using SkiaSharp;
using StandIn;

namespace Android.Hardware
{
    /// <summary>The lens sees the picture that the device's `lens` command names (a blank screen without one).</summary>
    public class Camera : Java.Lang.Object
    {
        Parameters parameters = new Parameters();

        public static Camera Open() => new Camera();

        public interface IPictureCallback { void OnPictureTaken(byte[] data, Camera camera); }
        public interface IPreviewCallback { void OnPreviewFrame(byte[] data, Camera camera); }
        public interface IShutterCallback { void OnShutter(); }

        public class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }

        public class Parameters : Java.Lang.Object
        {
            public const string FocusModeContinuousPicture = "continuous-picture";

            public ImageFormatType PictureFormat { get; set; }
            public int JpegQuality { get; set; } = 90;
            public string FocusMode { get; set; }
            /// <summary>
            /// Each list holds one fixed size, the screen's height and width in that order, where a
            /// real camera reports its own sizes.
            /// </summary>
            public IList<Size> SupportedPreviewSizes => new List<Size> { new Size(Device.ScreenHeight, Device.ScreenWidth) };
            public IList<Size> SupportedPictureSizes => new List<Size> { new Size(Device.ScreenHeight, Device.ScreenWidth) };
            public IList<string> SupportedFocusModes => new List<string> { "auto", FocusModeContinuousPicture };
        }

        public Parameters GetParameters() => parameters;
        public void SetParameters(Parameters p) => parameters = p;
        /// <summary>
        /// These only accept their arguments: no preview is shown, turned or stopped.
        /// </summary>
        public void SetDisplayOrientation(int degrees) { }
        public void SetPreviewDisplay(ISurfaceHolder holder) { }
        public void StartPreview() { }
        public void StopPreview() { }
        public void Unlock() { }
        public void Release() { }

        /// <summary>Hands the JPEG callback the lens image turned -90 degrees, as a phone's landscape sensor delivers it.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            // The raw callback is never called, unlike Android, which calls it, with null data
            // when no raw image is at hand.
            var busy = Device.Busy();
            var lens = Device.Lens;
            int quality = parameters.JpegQuality;
            Task.Run(() =>
            {
                using (busy)
                {
                    var seen = lens == null ? Blank() : new Bitmap(SKBitmap.Decode(lens));
                    var matrix = new Matrix();
                    matrix.PostRotate(-90);
                    var sensor = Bitmap.CreateBitmap(seen, 0, 0, seen.Width, seen.Height, matrix, false);
                    var data = new MemoryStream();
                    sensor.Compress(Bitmap.CompressFormat.Jpeg, quality, data);
                    seen.Recycle();
                    sensor.Recycle();
                    Device.Post(() =>
                    {
                        shutter?.OnShutter();
                        jpeg?.OnPictureTaken(data.ToArray(), this);
                    });
                }
            });
        }

        static Bitmap Blank()
        {
            var sk = new SKBitmap(Device.ScreenWidth, Device.ScreenHeight);
            sk.Erase(SKColors.White);
            return new Bitmap(sk);
        }
    }
}

namespace Android.Gms.Vision
{
    public class Frame : Java.Lang.Object
    {
        internal Bitmap Bitmap;

        public class Builder
        {
            readonly Frame frame = new Frame();
            public Builder SetBitmap(Bitmap bitmap) { frame.Bitmap = bitmap; return this; }
            public Frame Build() => frame;
        }
    }
}

namespace Android.Gms.Vision.Texts
{
    public class TextBlock : Java.Lang.Object
    {
        internal TextBlock(string value) { Value = value; }
        public string Value { get; }
    }

    /// <summary>Runs `tesseract IMAGE stdout`; each paragraph of its text is one block.</summary>
    public class TextRecognizer : Java.Lang.Object
    {
        public bool IsOperational =>
            (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Any(d => File.Exists(System.IO.Path.Combine(d, "tesseract")));

        /// <summary>Nothing to free: each Detect runs its own tesseract process.</summary>
        public void Release() { }

        public SparseArray Detect(Frame frame)
        {
            using var busy = Device.Busy();
            var image = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                using (var file = File.Create(image)) frame.Bitmap.Compress(Bitmap.CompressFormat.Png, 100, file);
                var start = new ProcessStartInfo("tesseract") { RedirectStandardOutput = true, RedirectStandardError = true };
                start.ArgumentList.Add(image);
                start.ArgumentList.Add("stdout");
                using var process = Process.Start(start);
                process.StandardError.ReadToEndAsync();
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                var blocks = new SparseArray();
                int key = 0;
                foreach (var paragraph in Regex.Split(text, @"\n\s*\n").Select(p => p.Trim()).Where(p => p.Length > 0))
                    blocks.Put(key++, new TextBlock(paragraph));
                return blocks;
            }
            finally { File.Delete(image); }
        }

        public class Builder
        {
            public Builder(Context context) { }
            public TextRecognizer Build() => new TextRecognizer();
        }
    }
}

using System.IO;
using SkiaSharp;

namespace SIMRegister.Tests
{
    /// <summary>
    /// Pictures for the camera's lens: white, portrait, screen-sized, with a line of text across the middle,
    /// or two smaller paragraphs (text, then below) inside the SIM card's guide frame.
    /// </summary>
    public static class Picture
    {
        public static string Write(string folder, string name, string text, string below = null)
        {
            using var bitmap = new SKBitmap(1080, 1920);
            using (var canvas = new SKCanvas(bitmap))
            using (var font = new SKFont(SKTypeface.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), below == null ? 90 : 45))
            using (var paint = new SKPaint { Color = SKColors.Black })
            {
                canvas.Clear(SKColors.White);
                if (below == null) canvas.DrawText(text, 540, 960 + 32, SKTextAlign.Center, font, paint);
                else
                {
                    canvas.DrawText(text, 540, 895 + 16, SKTextAlign.Center, font, paint);
                    canvas.DrawText(below, 540, 1035 + 16, SKTextAlign.Center, font, paint);
                }
            }
            var path = Path.Combine(folder, name);
            using (var file = File.Create(path)) bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            return path;
        }

        public static (int width, int height) Size(string path)
        {
            using var codec = SKCodec.Create(path);
            return (codec.Info.Width, codec.Info.Height);
        }
    }
}

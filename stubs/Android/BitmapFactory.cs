// Stand-in for Mono.Android's BitmapFactory and Bitmap.Compress: images of the app's drawables are decoded
// and encoded for real (PNG, JPEG) with SkiaSharp.
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        /// <summary>
        /// The image file of the app's drawable, decoded; null when the drawable is not an image file.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var prefix = "Resources/drawable/" + ResourceTable.Entry(id).Name + ".";
            var name = ActivityThread.App.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            using var stream = ActivityThread.App.GetManifestResourceStream(name);
            return SKBitmap.Decode(stream) is SKBitmap pixels ? new Bitmap(pixels) : null;
        }
    }

    public partial class Bitmap
    {
        readonly SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
            : this(pixels.Width, pixels.Height)
        {
            this.pixels = pixels;
        }

        /// <summary>
        /// Writes the image in the format (a bitmap made blank stays blank); quality counts for JPEG only.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var blank = pixels == null ? new SKBitmap(Width, Height) : null;
            blank?.Erase(SKColors.Transparent);
            using var data = (pixels ?? blank).Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(stream);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat()
            {
            }

            public static CompressFormat Png { get; } = new CompressFormat();

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }
}

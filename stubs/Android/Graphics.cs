// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables. Nothing is drawn: bitmaps
// know their size, drawables what they show, and paints and canvases keep the values they are given.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public static Color Black => new Color(0, 0, 0);

        public static Color DarkGray => new Color(0x44, 0x44, 0x44);

        public static Color LightGray => new Color(0xcc, 0xcc, 0xcc);

        public static Color White => new Color(255, 255, 255);

        public static Color Transparent => new Color(0);

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        /// <summary>
        /// #RRGGBB or #AARRGGBB.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Only hexadecimal forms parse here, and a bad one throws FormatException. Android
            // also accepts color names such as red, and throws IllegalArgumentException for
            // strings that are not 7 or 9 characters long.
            var value = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((int)(colorString.Length <= 7 ? value | 0xff000000 : value));
        }

        public int ToArgb() => argb;

        public static explicit operator int(Color color) => color.argb;

        public override string ToString() => "#" + argb.ToString("x8", CultureInfo.InvariantCulture);
    }

    public partial class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// The config is ignored and no size is checked, unlike Android, which throws for a width
        /// or height of zero or less.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// A PNG or JPEG image's size, read from its header; null for anything else.
        /// </summary>
        internal static Bitmap Decode(byte[] data)
        {
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
                return new Bitmap(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            for (var i = 2; data.Length > 3 && data[0] == 0xff && data[1] == 0xd8 && i + 9 < data.Length; i += 2 + BigEndian(data, i + 2, 2))
            {
                if (data[i] == 0xff && data[i + 1] >= 0xc0 && data[i + 1] <= 0xc3)
                    return new Bitmap(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
            }

            return null;
        }

        static int BigEndian(byte[] data, int offset, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
                value = value << 8 | data[offset + i];
            return value;
        }

        public sealed class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }

        /// <summary>
        /// Both draw calls do nothing, where Android paints into the canvas's bitmap.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public bool AntiAlias { get; set; }

        public Color Color { get; set; }

        public ColorFilter ColorFilter { get; private set; }

        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class ColorMatrix : Java.Lang.Object
    {
        internal float Saturation { get; private set; } = 1;

        /// <summary>
        /// Only the value is kept, where Android rewrites the matrix's entries.
        /// </summary>
        public void SetSaturation(float sat) => Saturation = sat;
    }

    public class ColorMatrixColorFilter : ColorFilter
    {
        public ColorMatrixColorFilter(ColorMatrix matrix)
        {
            Matrix = matrix;
        }

        internal ColorMatrix Matrix { get; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string familyName, TypefaceStyle style)
        {
            FamilyName = familyName;
            Style = style;
        }

        internal string FamilyName { get; }

        public TypefaceStyle Style { get; }

        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName, style);
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public static Drawable CreateFromPath(string pathName) => File.Exists(pathName) ? CreateFromBytes(File.ReadAllBytes(pathName)) : null;

        public static Drawable CreateFromStream(Stream stream, string srcName)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return CreateFromBytes(copy.ToArray());
        }

        /// <summary>
        /// Only PNG and JPEG data gives a drawable here; Android also decodes other formats such as
        /// GIF and WebP.
        /// </summary>
        static Drawable CreateFromBytes(byte[] data) => Bitmap.Decode(data) is Bitmap bitmap ? new BitmapDrawable(bitmap) : null;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    /// <summary>
    /// A drawable of the app's resources (Resource.Drawable), known by its name.
    /// </summary>
    sealed class ResourceDrawable : Drawable
    {
        public ResourceDrawable(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Icon : Java.Lang.Object
    {
    }
}

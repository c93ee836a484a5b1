// Stand-in for Mono.Android's Android.Content.Res: the screen's configuration, and the app's resources
// read from the app assembly (its generated Resource class and the files embedded as Resources/<folder>/<file>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// There is one shared Resources instance, Device, with fixed metrics, whereas on Android each
    /// context's resources follow the real display.
    /// </summary>
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// The stand-in screen is a phone held upright: 1080 x 1920 pixels at 3 pixels a dp.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();

        Resources()
        {
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3, ScaledDensity = 3 };

        public Configuration Configuration { get; } = new Configuration { Orientation = Orientation.Portrait };

        public Color GetColor(int id) => Color.ParseColor(ResourceTable.Value(id));

        public int GetDimensionPixelOffset(int id)
        {
            var text = ResourceTable.Value(id);
            var unit = text.TrimStart("-.0123456789".ToCharArray());
            var value = float.Parse(text.Substring(0, text.Length - unit.Length), CultureInfo.InvariantCulture);
            // Only sp, dp and dip are converted, and any other suffix such as pt, in or mm is
            // taken as pixels, whereas Android converts those units too. As on Android the result
            // is truncated, so 5.5dp gives 16.5 and then 16.
            return (int)(unit == "sp" ? value * DisplayMetrics.ScaledDensity : unit == "dp" || unit == "dip" ? value * DisplayMetrics.Density : value);
        }

        public Drawable GetDrawable(int id) => ResourceTable.Entry(id).Kind == "Color" ? new ColorDrawable(GetColor(id)) : new ResourceDrawable(ResourceTable.Entry(id).Name);

        public string GetResourceEntryName(int id) => ResourceTable.Entry(id).Name;

        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }

    /// <summary>
    /// The app's resource ids (its Resource class: Resource.Layout, Resource.Id, ...) and files.
    /// </summary>
    static class ResourceTable
    {
        static Dictionary<int, (string Kind, string Name)> entries;
        static Dictionary<string, int> ids;
        static Dictionary<string, string> values;

        public static (string Kind, string Name) Entry(int id)
        {
            Load();
            return entries.TryGetValue(id, out var entry) ? entry : throw new Resources.NotFoundException($"Resource ID #0x{id:x}");
        }

        /// <summary>
        /// The id's name, or null for an id the app's resources do not hold.
        /// </summary>
        public static string NameOf(int id)
        {
            Load();
            return entries.TryGetValue(id, out var entry) ? entry.Name : null;
        }

        /// <summary>
        /// The id a reference such as @+id/name or @layout/name stands for; 0 for the framework's.
        /// </summary>
        public static int Reference(string reference)
        {
            Load();
            var parts = reference.TrimStart('@', '+').Split('/');
            var key = parts.Length == 2 ? Kind(parts[0]) + "/" + parts[1] : null;
            // A name as written (ids differ by case alone), else in any case (file names aapt lower-cased).
            return key == null ? 0 : ids.TryGetValue(key, out var id) ? id : ids.FirstOrDefault(pair => string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// An attribute's text: literal, or the value of a @string/name reference.
        /// </summary>
        public static string Text(string text)
        {
            Load();
            return text != null && text.StartsWith("@string/", StringComparison.Ordinal) ? values.GetValueOrDefault("String/" + text.Substring(8)) : text;
        }

        public static string Value(int id)
        {
            var entry = Entry(id);
            var value = values.TryGetValue(entry.Kind + "/" + entry.Name, out var text) ? text : throw new Resources.NotFoundException($"{entry.Kind} {entry.Name} is in no values file");
            // A framework reference such as @android:color/white matches no app id, so Reference
            // gives 0 and the lookup goes on with id 0, whereas Android resolves it to the
            // framework's value.
            return value.StartsWith("@", StringComparison.Ordinal) ? Value(Reference(value)) : value;
        }

        public static XElement Layout(int id)
        {
            var name = Entry(id).Name;
            using var stream = Open("Resources/layout/" + name + ".xml") ?? throw new Resources.NotFoundException("no layout file " + name);
            return XDocument.Load(stream).Root;
        }

        static Stream Open(string logicalName)
        {
            var name = ActivityThread.App.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, logicalName, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : ActivityThread.App.GetManifestResourceStream(name);
        }

        static string Kind(string xmlType) => xmlType switch { "dimen" => "Dimension", "anim" => "Animation", _ => char.ToUpperInvariant(xmlType[0]) + xmlType.Substring(1) };

        static void Load()
        {
            if (entries != null)
                return;
            var app = ActivityThread.App;
            var loadedIds = new Dictionary<string, int>();
            var loadedEntries = new Dictionary<int, (string, string)>();
            var resource = app.GetTypes().FirstOrDefault(type => type.Name == "Resource" && !type.IsNested);
            foreach (var kind in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(field => field.IsLiteral && field.FieldType == typeof(int)))
                {
                    var id = (int)field.GetRawConstantValue();
                    loadedEntries.TryAdd(id, (kind.Name, field.Name));
                    loadedIds.TryAdd(kind.Name + "/" + field.Name, id);
                }
            }

            values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in app.GetManifestResourceNames().Where(name => name.StartsWith("Resources/values/", StringComparison.OrdinalIgnoreCase)))
            {
                using var stream = app.GetManifestResourceStream(file);
                foreach (var element in XDocument.Load(stream).Root.Elements().Where(element => element.Attribute("name") != null))
                    values[Kind(element.Attribute("type")?.Value ?? element.Name.LocalName) + "/" + element.Attribute("name").Value] = element.Value.Trim();
            }

            ids = loadedIds;
            entries = loadedEntries;
        }
    }
}

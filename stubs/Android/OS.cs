// Stand-in for Mono.Android's Android.OS, Android.Runtime, Android.Util, Android.Net and the framework's
// Android.Resource ids: a device of its own (build values, screen metrics), bundles and URIs.
using System;
using System.Collections.Generic;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string : null;

        public ICollection<string> KeySet() => values.Keys;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue;
    }

    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        P = 28,
    }

    /// <summary>
    /// The stand-in device: an Android 9 phone.
    /// </summary>
    public class Build : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed for every run; on Android they describe the device the app runs on.
        /// </summary>
        public static string Manufacturer => "generic";

        public static string Model => "Phone stand-in";

        public class VERSION : Java.Lang.Object
        {
            public static string Release => "9";

            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }

        public float ScaledDensity { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => text;
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
    }
}

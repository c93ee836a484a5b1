using System;
using Android.OS;

namespace DroidShared
{
    public static class AndroidDeviceLookerUpper
    {
        /// <summary>
        /// The device as its owner would name it: maker and model, the maker once.
        /// </summary>
        public static string GetDeviceName()
        {
            string manufacturer = Build.Manufacturer;
            string model = Build.Model;
            if (model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
            {
                return Capitalize(model);
            }
            return Capitalize(manufacturer) + " " + model;
        }

        static string Capitalize(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}

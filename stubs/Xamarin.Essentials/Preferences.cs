// Stand-in for Xamarin.Essentials Preferences: kept in a file in the app's data folder.
namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly SettingsFile File = new SettingsFile("preferences.json");

        public static bool ContainsKey(string key) => File.Get(key) != null;

        public static string Get(string key, string defaultValue) => File.Get(key) ?? defaultValue;

        public static void Set(string key, string value) => File.Set(key, value);
    }
}

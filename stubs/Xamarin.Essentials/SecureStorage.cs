// Stand-in for Xamarin.Essentials SecureStorage: kept in a file in the app's data folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly SettingsFile File = new SettingsFile("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(File.Get(key));

        public static Task SetAsync(string key, string value)
        {
            File.Set(key, value);
            return Task.CompletedTask;
        }
    }
}

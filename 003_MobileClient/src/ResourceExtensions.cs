/*
 * Reads an application resource by key; a missing key casts null, which throws for value types.
 */
namespace MobileClient
{
    public static class ResourceExtensions
    {
        public static T GetResource<T>(this Xamarin.Forms.Application application, string key)
        {
            application.Resources.TryGetValue(key, out object value);
            return (T)value;
        }
    }
}

// Stand-in for Xamarin.Essentials Vibration: the phone stand-in learns of it through Vibrated.
using System;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static event Action<TimeSpan> Vibrated;

        public static void Vibrate(TimeSpan duration) => Vibrated?.Invoke(duration);
    }
}

// Stand-in for Plugin.CurrentActivity (not served): the current activity is the one in front on the
// Android stand-in.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        class CurrentActivity : ICurrentActivity
        {
            public Activity Activity => ActivityThread.TopActivity;
        }
    }
}

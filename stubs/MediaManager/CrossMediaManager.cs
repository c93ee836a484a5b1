// Stand-in for Plugin.MediaManager (not served): the media manager and its playback controller. Nothing
// plays here; the app only asks for the controller.
using Plugin.MediaManager.Abstractions;

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();

        class MediaManagerImplementation : IMediaManager, IPlaybackController
        {
            public IPlaybackController PlaybackController => this;
        }
    }
}

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaManager
    {
        IPlaybackController PlaybackController { get; }
    }

    public interface IPlaybackController
    {
    }
}

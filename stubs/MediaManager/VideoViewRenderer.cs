// Stand-in for Plugin.MediaManager.Forms' Android renderer (not served): Init keeps the renderer in the
// app; the phone shows a VideoView as the view it is, so there is no renderer to register.
namespace Plugin.MediaManager.Forms.Android
{
    public static class VideoViewRenderer
    {
        public static void Init()
        {
        }
    }
}

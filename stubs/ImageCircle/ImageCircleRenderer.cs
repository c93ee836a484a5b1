// Stand-in for Xam.Plugins.Forms.ImageCircle's Android renderer (not served): Init keeps the renderer in
// the app; the phone shows a CircleImage as the Forms image, so there is no renderer to register.
namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}

// Stand-in for Xam.Plugins.Forms.ImageCircle's CircleImage (not served): an image a phone draws in a
// circle; here it is the Forms image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}

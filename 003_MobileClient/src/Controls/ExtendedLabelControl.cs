/*
 * A Label subclass that adds no members of its own.
 */
using Xamarin.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace MobileClient.Controls
{
    public class ExtendedLabelControl : Label
    {
    }
}

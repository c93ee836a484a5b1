// Stand-in for Forms9Patch.StackLayout (not served): a Forms stack layout.
namespace Forms9Patch
{
    public class StackLayout : Xamarin.Forms.StackLayout
    {
    }
}

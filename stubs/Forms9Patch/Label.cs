// Stand-in for Forms9Patch.Label (not served): a Forms label.
namespace Forms9Patch
{
    public class Label : Xamarin.Forms.Label
    {
        public Label()
        {
        }

        public Label(string text)
        {
            Text = text;
        }
    }
}

/*
 * An Entry with a plain IsBorderDisabled flag, which is an ordinary property and not bindable.
 */
using Xamarin.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace MobileClient.Controls
{
    public class ExtendedEntryControl : Entry
    {
		public bool IsBorderDisabled { get; set; }
    }
}

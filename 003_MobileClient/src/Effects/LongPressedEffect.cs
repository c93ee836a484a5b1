using System;
using Xamarin.Forms;

namespace MobileClient.Effects
{
    /// <summary>
    /// Marks an element whose long press raises LongPressed, with the element as sender. The
    /// phone's own effect detects the press and calls OnLongPressed.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public LongPressedEffect() : base("MobileClient.LongPressedEffect")
        {
        }

        public event EventHandler LongPressed;

        public void OnLongPressed(Element element)
        {
            LongPressed?.Invoke(element, EventArgs.Empty);
        }
    }
}

/*
 * A two-value enum naming vertical or horizontal direction for controls.
 */
using LayoutOptions = Xamarin.Forms.LayoutOptions;

namespace MobileClient.Controls
{
    public enum Orientation { Vertical, Horizontal }
}

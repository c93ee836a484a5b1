using System;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// A toolbar item that raises SafeClicked when it is tapped.
    /// </summary>
    public class SafeToolbarItem : ToolbarItem
    {
        public SafeToolbarItem()
        {
            Clicked += (sender, e) => SafeClicked?.Invoke(this, e);
        }

        public event EventHandler SafeClicked;
    }

    /// <summary>
    /// A button that raises SafeClicked when it is tapped.
    /// </summary>
    public class SafeButton : Button
    {
        public SafeButton()
        {
            Clicked += (sender, e) => SafeClicked?.Invoke(this, e);
        }

        public event EventHandler SafeClicked;
    }

    /// <summary>
    /// A label, such as a link, that raises SafeClicked when it is tapped.
    /// </summary>
    public class SafeLabel : Label
    {
        public SafeLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => SafeClicked?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }

        public event EventHandler SafeClicked;
    }
}

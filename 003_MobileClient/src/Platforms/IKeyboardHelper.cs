/*
 * A contract for hiding the on-screen keyboard and raising an event when it is shown.
 */
using System;

namespace MobileClient.Platforms
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();

        event EventHandler KeyboardShown;
    }
}

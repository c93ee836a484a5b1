/*
 * Types for a chat's context menu and events: a caption paired with its action, a callback listing
 * commands for a message id, and event data.
 */
using System;

namespace MobileClient.Controls.CCV4
{
    /// <summary>
    /// One command of a chat entry's context menu.
    /// </summary>
    public class MenuCommandActions
    {
        public string MenuCommandCaption { get; set; }

        public Action MenuCommandAction { get; set; }
    }

    /// <summary>
    /// Called with a message id, it returns the menu entries to show for that message.
    /// </summary>
    public delegate System.Collections.Generic.List<MenuCommandActions> MenuCommandCallbackHandler(string msgID);

    public class ChatItemClickedEventArgs : EventArgs
    {
        public string MsgID { get; set; }
    }

    public class MessageEnteredEventArgs : EventArgs
    {
        public string MessageText { get; set; }
    }
}

/*
 * Event data that carries one string, set in the constructor and read-only afterwards.
 */
using System;

namespace MobileClient.Controls
{
    public class EntryAddedEventArgs : EventArgs
    {
        public string Value{ get; }

        public EntryAddedEventArgs(string value)
        {
            Value = value;
        }
    }
}

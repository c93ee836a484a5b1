/*
 * Event data holding a From string and a DecryptionFailedReason, both set once by the constructor
 * and read-only afterwards.
 */
using System;

namespace MobileClient.ViewModels
{
    public class DecryptionFailedEventArgs : EventArgs
    {
        public DecryptionFailedEventArgs(string from, DecryptionFailedReason reason)
        {
            From = from;
            Reason = reason;
        }

        public string From { get; }

        public DecryptionFailedReason Reason { get; }
    }
}

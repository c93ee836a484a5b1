/*
 * Event data holding only the identifier of a newly added receipt, read-only.
 */
using System;

namespace MobileClient.Messaging
{
    public class ReceiptAddedEventArgs : EventArgs
    {
        public ReceiptAddedEventArgs(string receiptId)
        {
            ReceiptId = receiptId;
        }

        public string ReceiptId { get; }
    }
}

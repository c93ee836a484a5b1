using System.Collections.Generic;

namespace Chat.Messaging
{
    /// <summary>
    /// The receipts pushed over SignalR; HasMoreReceipts asks the client to fetch the rest.
    /// </summary>
    public class ReceiptCollection
    {
        public List<Receipt> Receipts { get; set; }

        public bool HasMoreReceipts { get; set; }
    }
}

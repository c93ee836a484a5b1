/*
 * Event data pairing a sent message's identifier with its CryptoStatus; both are set at
 * construction and read-only afterward.
 */
using System;
using MobileClient.Data.Models;

namespace MobileClient.Messaging
{
    public class MessageSentEventArgs : EventArgs
    {
        public MessageSentEventArgs(string messageId, CryptoStatus cryptoStatus)
        {
            MessageId = messageId;
            CryptoStatus = cryptoStatus;
        }

        public string MessageId { get; }

        public CryptoStatus CryptoStatus { get; }
    }
}

/*
 * Stores one message of a room with its sender, text, delivery flags, crypto status, photos and
 * reactions. The context indexes ServerId, Originated and both delivery flags for filtering.
 */
using System;
using System.Collections.Generic;

namespace MobileClient.Data.Models
{
    public class MessageModel
    {
        #region Properties

        public int Id { get; set; }

        public int RoomId { get; set; }

        public RoomModel Room { get; set; }

        public string ServerId { get; set; }

        public DateTime SentOn { get; set; }

        public string From { get; set; }

        public string Message { get; set; }

        public bool Originated { get; set; }

        public List<PhotoModel> Photos { get; set; }

        public bool DeliveredToServer { get; set; }

        public bool DeliveredToClient { get; set; }

        public CryptoStatus CryptoStatus { get; set; }

        /// <summary>
        /// Null when no receipt time is stored.
        /// </summary>
        public DateTime? ReceiptedOn { get; set; }

        public List<ReactionModel> Reactions { get; set; }

        #endregion
    }
}

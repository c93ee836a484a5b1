/*
 * Stores one emoji reaction to a message, with its sender and an Originated flag.
 */
namespace MobileClient.Data.Models
{
    public class ReactionModel
    {
        #region Properties

        public int Id { get; set; }

        public int MessageId { get; set; }

        public MessageModel Message { get; set; }

        public string From { get; set; }

        public string Emoji { get; set; }

        public bool Originated { get; set; }

        #endregion
    }
}

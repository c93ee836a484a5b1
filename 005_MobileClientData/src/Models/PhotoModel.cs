/*
 * Stores one named image as raw bytes, attached to a message through MessageId.
 */
namespace MobileClient.Data.Models
{
    public class PhotoModel
    {
        #region Properties

        public int Id { get; set; }

        public int MessageId { get; set; }

        public MessageModel Message { get; set; }

        public string Name { get; set; }

        public byte[] Data { get; set; }

        #endregion
    }
}

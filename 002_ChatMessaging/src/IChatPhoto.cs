/*
 * A chat photo: its name as encrypted bytes, and a blob identifier.
 */
namespace Chat.Messaging
{
    public interface IChatPhoto
    {
        byte[] EncryptedName { get; }

        string BlobId { get; }
    }
}

/*
 * Pairs an encrypted photo name with the id of the blob that holds the photo, serialized under
 * "enc-name" and "id".
 */
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Messaging
{
    public class ChatPhoto : IChatPhoto
    {
        public const string EncryptedNameFieldName = "enc-name";
        public const string IdFieldName = "id";

        /// <summary>
        /// Needed by JSON deserializers, which set the properties after construction.
        /// </summary>
        public ChatPhoto()
        {
        }

        public ChatPhoto(byte[] encryptedName, string blobId)
        {
            EncryptedName = encryptedName;
            BlobId = blobId;
        }

        [JsonProperty(EncryptedNameFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(EncryptedNameFieldName)]
        public byte[] EncryptedName { get; set; }

        [JsonProperty(IdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(IdFieldName)]
        public string BlobId { get; set; }
    }
}

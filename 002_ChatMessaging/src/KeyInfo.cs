/*
 * Records one user's copy of a message key: the user name, a key id and the key bytes in encrypted
 * form. ChatMessage.GetKey finds an entry by name.
 */
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Messaging
{
    public class KeyInfo
    {
        public const string NameFieldName = "name";
        public const string IdFieldName = "id";
        public const string KeyFieldName = "key";

        /// <summary>
        /// Used by deserializers; the Android payload's DeserializeKey uses the three-argument
        /// constructor instead.
        /// </summary>
        public KeyInfo()
        {
        }

        public KeyInfo(string name, string id, byte[] encryptedKey)
        {
            Name = name;
            KeyId = id;
            EncryptedKey = encryptedKey;
        }

        [JsonProperty(NameFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(NameFieldName)]
        public string Name { get; set; }

        [JsonProperty(IdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(IdFieldName)]
        public string KeyId { get; set; }

        [JsonProperty(KeyFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(KeyFieldName)]
        public byte[] EncryptedKey { get; set; }
    }
}

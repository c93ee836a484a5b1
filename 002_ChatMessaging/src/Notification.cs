/*
 * Wraps a chat message addressed to one recipient together with a public key, under the keys "to",
 * "m" and "pk".
 */
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Messaging
{
    public class Notification
    {
        public const string ToFieldName = "to";
        public const string MessageFieldName = "m";
        public const string PublicKeyFieldName = "pk";

        public Notification()
        {
        }

        /// <summary>
        /// To is a single name here, whereas the wrapped ChatMessage.To is a list.
        /// </summary>
        public Notification(string to, ChatMessage chatMessage, byte[] publicKey)
        {
            To = to;
            ChatMessage = chatMessage;
            PublicKey = publicKey;
        }

        [JsonProperty(ToFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ToFieldName)]
        public string To { get; set; }

        [JsonProperty(MessageFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(MessageFieldName)]
        public ChatMessage ChatMessage { get; set; }

        [JsonProperty(PublicKeyFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(PublicKeyFieldName)]
        public byte[] PublicKey { get; set; }
    }
}

using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Messaging
{
    /// <summary>
    /// Tells the sender that the message with this id reached a recipient.
    /// </summary>
    public class Receipt
    {
        public const string IdFieldName = "id";
        public const string SentOnFieldName = "on";

        [JsonProperty(IdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(IdFieldName)]
        public string Id { get; set; }

        [JsonProperty(SentOnFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(SentOnFieldName)]
        public string SentOn { get; set; }
    }
}

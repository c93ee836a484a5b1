/*
 * Carries one page of fetched messages and one page of receipts, each with its own continuation
 * value, so the two lists are paged separately.
 */
using System.Collections.Generic;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace Chat.Messaging
{
    public class FetchResults
    {
        public const string MessagesFieldName = "m";
        public const string MessagesContinuationTokenFieldName = "mc";
        public const string ReceiptsFieldName = "r";
        public const string ReceiptsContinuationTokenFieldName = "rc";

        [JsonProperty(MessagesFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(MessagesFieldName)]
        public List<ChatMessage> Messages { get; set; }

        /// <summary>
        /// Serialized as "mc". The property name says key and the constant says token, but both
        /// refer to this one value.
        /// </summary>
        [JsonProperty(MessagesContinuationTokenFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(MessagesContinuationTokenFieldName)]
        public string MessagesContinuationKey { get; set; }

        [JsonProperty(ReceiptsFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReceiptsFieldName)]
        public List<Receipt> Receipts { get; set; }

        [JsonProperty(ReceiptsContinuationTokenFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReceiptsContinuationTokenFieldName)]
        public string ReceiptsContinuationKey { get; set; }
    }
}

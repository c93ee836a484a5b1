/*
 * Describes a push payload for Apple devices: the standard APNs "aps" dictionary sits alongside
 * custom top-level keys carrying the chat message fields, per-user encrypted keys and a public
 * key. Unlike the Android data block it keeps typed values. The JSON serializer therefore writes
 * byte arrays as standard base64 strings and photos and keys as nested objects under their own
 * JSON names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Chat.Messaging
{
    public class AppleNotificationPayload
    {
        public const string ApsFieldName = "aps";
        public const string IdFieldName = "id";
        public const string ReferenceIdFieldName = "ref";
        public const string SentOnFieldName = "on";
        /// <summary>
        /// Uses "from" for the sender where the Android data block uses "f".
        /// </summary>
        public const string FromFieldName = "from";
        public const string ToFieldName = "to";
        public const string RecipientsFieldName = "for";
        public const string RoomIdFieldName = "rid";
        public const string ReactionFieldName = "react";
        public const string EncryptedMessageFieldName = "m";
        public const string EncryptedPhotosFieldName = "photos";
        public const string KeysFieldName = "keys";
        public const string PublicKeyFieldName = "pk";

        /// <summary>
        /// A loose dictionary, so any APNs keys, such as alert or badge, can be set without a
        /// dedicated type.
        /// </summary>
        [JsonProperty(ApsFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ApsFieldName)]
        public Dictionary<string, object> Aps { get; set; }

        [JsonProperty(IdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(IdFieldName)]
        public string Id { get; set; }

        [JsonProperty(ReferenceIdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReferenceIdFieldName)]
        public string? ReferenceId { get; set; }

        [JsonProperty(SentOnFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(SentOnFieldName)]
        public string SentOn { get; set; }

        [JsonProperty(FromFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(FromFieldName)]
        public string From { get; set; }

        [JsonProperty(ToFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ToFieldName)]
        public string To { get; set; }

        /// <summary>
        /// A JSON array of recipient names, unlike the single string the Android payload sends
        /// under "for".
        /// </summary>
        [JsonProperty(RecipientsFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(RecipientsFieldName)]
        public List<string> Recipients { get; set; }

        [JsonProperty(RoomIdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(RoomIdFieldName)]
        public string RoomId { get; set; }

        [JsonProperty(ReactionFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReactionFieldName)]
        public string? Reaction { get; set; }

        [JsonProperty(EncryptedMessageFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(EncryptedMessageFieldName)]
        public byte[] EncryptedMessage { get; set; }

        [JsonProperty(EncryptedPhotosFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(EncryptedPhotosFieldName)]
        public List<ChatPhoto>? EncryptedPhotos { get; set; }

        [JsonProperty(KeysFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(KeysFieldName)]
        public List<KeyInfo>? Keys { get; set; }

        /// <summary>
        /// The key "pk" matches Notification.PublicKeyFieldName, so a notification's public key
        /// lands in this field by name.
        /// </summary>
        [JsonProperty(PublicKeyFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(PublicKeyFieldName)]
        public byte[]? PublicKey { get; set; }
    }
}

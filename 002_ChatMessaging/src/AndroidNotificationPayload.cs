/*
 * Defines the JSON shape of a Firebase Cloud Messaging request for Android. The request is a
 * top-level object holding a device token, an optional visible notification and a data block.
 * Every serialized data value is a string, which matches FCM's rule that data payload values are
 * strings. Typed properties sit beside the string ones and convert on assignment: byte arrays
 * become base64url text, and photo and key lists are packed into comma-separated entries whose
 * parts are joined by '%'. Receivers rebuild the lists with the static DeserializePhotos and
 * DeserializeKeys, because the typed list properties have no getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Chat.Messaging
{
    // See https://firebase.google.com/docs/cloud-messaging/concept-options.

    public class AndroidNotificationPayload
    {
        /// <summary>
        /// Both serializer attributes below use these constants, so Newtonsoft.Json and
        /// System.Text.Json emit identical keys; editing a constant changes the wire format for
        /// both.
        /// </summary>
        public const string TokenFieldName = "token";
        public const string NotificationFieldName = "notification";
        public const string DataFieldName = "data";

        [JsonProperty(TokenFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(TokenFieldName)]
        public string? Token { get; set; }

        [JsonProperty(NotificationFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(NotificationFieldName)]
        public AndroidNotificationPayloadNotification? Notification { get; set; }

        [JsonProperty(DataFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(DataFieldName)]
        public AndroidNotificationPayloadData? Data { get; set; }
    }

    /// <summary>
    /// Only the string properties are serialized; the byte-array and list properties further down
    /// are ignored by both serializers and write into the string ones.
    /// </summary>
    public class AndroidNotificationPayloadData
    {
        public const string IdFieldName = "id";
        public const string ReferenceIdFieldName = "ref";
        public const string SentOnFieldName = "on";
        /// <summary>
        /// The sender goes under "f" here, while AppleNotificationPayload and ChatMessage use
        /// "from", so this data block is not interchangeable with them on the wire.
        /// </summary>
        public const string FromFieldName = "f";
        public const string ToFieldName = "to";
        /// <summary>
        /// Recipients is a single string here, whereas the Apple payload carries a JSON list under
        /// the same "for" key.
        /// </summary>
        public const string RecipientsFieldName = "for";
        public const string RoomIdFieldName = "rid";
        public const string TypeFieldName = "type";
        public const string ReactionFieldName = "react";
        public const string EncryptedMessageFieldName = "m";
        public const string EncryptedPhotosFieldName = "photos";
        public const string KeysFieldName = "keys";

        [JsonProperty(IdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(IdFieldName)]
        public string Id { get; set; }

        [JsonProperty(ReferenceIdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReferenceIdFieldName)]
        public string ReferenceId { get; set; }

        [JsonProperty(SentOnFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(SentOnFieldName)]
        public string SentOn { get; set; }

        [JsonProperty(FromFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(FromFieldName)]
        public string From { get; set; }

        [JsonProperty(ToFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ToFieldName)]
        public string To { get; set; }

        [JsonProperty(TypeFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(TypeFieldName)]
        public string Type { get; set; }

        [JsonProperty(RecipientsFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(RecipientsFieldName)]
        public string Recipients { get; set; }

        [JsonProperty(RoomIdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(RoomIdFieldName)]
        public string RoomId { get; set; }

        [JsonProperty(ReactionFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReactionFieldName)]
        public string Reaction { get; set; }

        [JsonProperty(EncryptedMessageFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(EncryptedMessageFieldName)]
        public string EncryptedMessageValue { get; set; }

        [JsonProperty(EncryptedPhotosFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(EncryptedPhotosFieldName)]
        public string EncryptedPhotosValue { get; set; }

        [JsonProperty(KeysFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(KeysFieldName)]
        public string KeysValue { get; set; }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public byte[] EncryptedMessage
        {
            // Decodes the stored base64url text on every read; a null stored string reads back as
            // null.
            get
            {
                if (EncryptedMessageValue != null)
                {
                    return Common.Utilities.DecodeBase64Url(EncryptedMessageValue);
                }
                else
                {
                    return null;
                }
            }

            set
            {
                // Assigning null clears the string field instead of encoding anything.
                EncryptedMessageValue = value == null ? null : Common.Utilities.EncodeBase64Url(value);
            }
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public List<ChatPhoto> EncryptedPhotos
        {
            // Write-only: the list is packed into EncryptedPhotosValue at assignment, so later
            // edits to the same list object are not reflected until it is assigned again.
            set => EncryptedPhotosValue = Serialize(value);
        }

        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public List<KeyInfo> Keys
        {
            // Same as EncryptedPhotos: packs into KeysValue at assignment and has no getter.
            set => KeysValue = Serialize(value);
        }

        /// <summary>
        /// Returns null for a null list and an empty string for an empty list. Entries are
        /// separated by ',' and their parts by '%', so neither character may appear in a blob id,
        /// key name or key id; base64url text never contains them.
        /// </summary>
        private string Serialize(List<ChatPhoto> photos)
        {
            if (photos == null)
            {
                return null;
            }

            return string.Join(",", photos.Select(Serialize));
        }

        private string Serialize(List<KeyInfo> keys)
        {
            if (keys == null)
            {
                return null;
            }

            return string.Join(",", keys.Select(Serialize));
        }

        /// <summary>
        /// Inverse of the photo packing. Null input gives null, and empty segments between commas
        /// are skipped. A malformed entry becomes a null element rather than an exception, so
        /// callers must expect nulls in the list. For example, "E%B,,X" yields a photo built from E
        /// and B, then a null for X.
        /// </summary>
        public static List<ChatPhoto> DeserializePhotos(string value)
        {
            return value
                ?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(DeserializePhoto)
                .ToList();
        }

        /// <summary>
        /// Same rules as DeserializePhotos, but each entry must split into exactly three parts.
        /// </summary>
        public static List<KeyInfo> DeserializeKeys(string value)
        {
            return value
                ?.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(DeserializeKey)
                .ToList();
        }

        /// <summary>
        /// Entry format is base64url(EncryptedName)%BlobId, the order DeserializePhoto reads back.
        /// </summary>
        private static string Serialize(ChatPhoto photo)
        {
            return Common.Utilities.EncodeBase64Url(photo.EncryptedName) + '%' + photo.BlobId;
        }

        /// <summary>
        /// Entry format is Name%KeyId%base64url(EncryptedKey); e.g. name u1 and id k7 give "u1%k7%"
        /// followed by the encoded key.
        /// </summary>
        private static string Serialize(KeyInfo key)
        {
            return key.Name + '%' + key.KeyId + '%' + Common.Utilities.EncodeBase64Url(key.EncryptedKey);
        }

        private static ChatPhoto DeserializePhoto(string value)
        {
            var components = value.Split('%');
            // Any other part count, such as a blob id containing '%', turns this one entry into
            // null without failing the rest of the list.
            if (components.Length != 2)
            {
                return null;
            }

            var encryptedName = Common.Utilities.DecodeBase64Url(components[0]);
            var blobId = components[1];
            return new ChatPhoto(encryptedName, blobId);
        }

        private static KeyInfo DeserializeKey(string value)
        {
            var components = value.Split('%');
            // A key entry needs name, id and key, so any count other than three yields null for
            // this entry.
            if (components.Length != 3)
            {
                return null;
            }

            return new KeyInfo(components[0], components[1], Common.Utilities.DecodeBase64Url(components[2]));
        }
    }

    /// <summary>
    /// Maps to FCM's visible notification block with only a title and body; the encrypted content
    /// travels in AndroidNotificationPayloadData instead.
    /// </summary>
    public class AndroidNotificationPayloadNotification
    {
        public const string TitleFieldName = "title";
        public const string BodyFieldName = "body";

        [JsonProperty(TitleFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(TitleFieldName)]
        public string Title { get; set; }

        [JsonProperty(BodyFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(BodyFieldName)]
        public string Body { get; set; }
    }
}

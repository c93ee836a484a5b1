/*
 * Models one chat message as exchanged in JSON: ids, a string timestamp, sender and recipient
 * names, an encrypted body or reaction, encrypted photo references and the per-user wrapped keys.
 * Helper methods report which users a message involves, which wrapped key belongs to a given user,
 * and which photos it carries.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Chat.Messaging
{
    public class ChatMessage
    {
        public const string IdFieldName = "id";
        public const string ReferenceIdFieldName = "ref";
        public const string SentOnFieldName = "on";
        public const string FromFieldName = "from";
        public const string ToFieldName = "to";
        public const string RoomIdFieldName = "rid";
        public const string MessageFieldName = "m";
        public const string PhotosFieldName = "photos";
        public const string ReactionFieldName = "react";
        public const string KeysFieldName = "keys";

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
        public List<string> To { get; set; }

        [JsonProperty(RoomIdFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(RoomIdFieldName)]
        public string RoomId { get; set; }

        [JsonProperty(MessageFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(MessageFieldName)]
        public byte[]? EncryptedMessage { get; set; }

        [JsonProperty(ReactionFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(ReactionFieldName)]
        public string? Reaction { get; set; }

        [JsonProperty(PhotosFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(PhotosFieldName)]
        public List<ChatPhoto>? EncryptedPhotos { get; set; }

        /// <summary>
        /// Returns recipients plus sender with duplicates removed, keeping first-seen order: To
        /// ["a","b"] with From "a" gives ["a","b"]. To must not be null, because Concat needs a
        /// source sequence.
        /// </summary>
        public List<string> GetUsers()
        {
            return To.Concat(new List<string> { From }).Distinct().ToList();
        }

        [JsonProperty(KeysFieldName)]
        [System.Text.Json.Serialization.JsonPropertyName(KeysFieldName)]
        public List<KeyInfo>? Keys { get; set; }

        /// <summary>
        /// Compares Name with ordinal string equality and returns the first match; returns null
        /// when Keys is null or nothing matches.
        /// </summary>
        public KeyInfo? GetKey(string username)
        {
            return Keys?.FirstOrDefault(key => key.Name == username);
        }

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration, and a null photo list yields an empty
        /// sequence rather than null.
        /// </summary>
        public IEnumerable<IChatPhoto> GetAllPhotos()
        {
            if (EncryptedPhotos != null)
            {
                foreach (var photo in EncryptedPhotos)
                {
                    yield return photo;
                }
            }
        }
    }

    internal class ChatMessageType
    {
    }
}

/*
 * Converts chat messages and notifications to and from JSON using Newtonsoft.Json only, so the
 * System.Text.Json attributes on these types play no part here.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;
using Formatting = Newtonsoft.Json.Formatting;

namespace Chat.Messaging
{
    public static class MessageSerializer
    {
        /// <summary>
        /// Null properties are left out on output, so optional fields such as "ref" or "react" are
        /// absent rather than written as null. Deserialization uses default settings and accepts
        /// either form.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string Serialize(ChatMessage message)
        {
            return JsonConvert.SerializeObject(message, Formatting.None, Settings);
        }

        public static FetchResults DeserializeMessages(string json)
        {
            return JsonConvert.DeserializeObject<FetchResults>(json);
        }

        public static string Serialize(Notification notification)
        {
            return JsonConvert.SerializeObject(notification, Settings);
        }

        public static Notification DeserializeNotification(string json)
        {
            return JsonConvert.DeserializeObject<Notification>(json);
        }
    }
}

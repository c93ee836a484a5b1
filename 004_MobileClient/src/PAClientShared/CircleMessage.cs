using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace PAClientShared
{
    /// <summary>
    /// One message of a circle's topic stream. Every change to a circle goes out as one, and every
    /// device builds the circle by applying them in the server's order, from the first one on.
    /// Kind says which fields it carries.
    /// </summary>
    public class CircleMessage
    {
        public string Kind { get; set; }
        /// <summary>The sender's member, set by the sender; the server stamps only the device.</summary>
        public string FromMasterProfileID { get; set; }
        public DateTime SentUTC { get; set; }

        public AppSettings Settings { get; set; }
        public TopicMergedSettings Topic { get; set; }
        public MasterProfileSettings Profile { get; set; }
        public string MasterProfileID { get; set; }
        public string TopicID { get; set; }
        public List<string> MemberIDs { get; set; }

        public string ToDeviceID { get; set; }
        public string WrappedKey { get; set; }

        public MessageWithUserID Message { get; set; }
        public string MsgID { get; set; }
        public string MarkupText { get; set; }
        public GlobalFileRecord File { get; set; }

        /// <summary>The device the server says sent it; set on receipt, never sent.</summary>
        [JsonIgnore]
        public string FromDeviceID { get; set; }
    }

    public static class CircleMessageKinds
    {
        /// <summary>Settings: the circle's name, description and creation date.</summary>
        public const string Settings = "Settings";
        /// <summary>Topic: a new topic, or the new name of a known one.</summary>
        public const string Topic = "Topic";
        /// <summary>TopicID, MemberIDs: members added to the topic.</summary>
        public const string TopicMembers = "TopicMembers";
        /// <summary>Profile: a member's profile, replaced whole.</summary>
        public const string Profile = "Profile";
        /// <summary>MasterProfileID: a member joined.</summary>
        public const string Member = "Member";
        /// <summary>MasterProfileID: a member was removed.</summary>
        public const string MemberRemoved = "MemberRemoved";
        /// <summary>In clear: a device that joined asks for the circle's key.</summary>
        public const string KeyRequest = "KeyRequest";
        /// <summary>In clear: WrappedKey is the circle's key wrapped for ToDeviceID's public key.</summary>
        public const string KeyGrant = "KeyGrant";
        /// <summary>Message: a topic's new message.</summary>
        public const string Message = "Message";
        /// <summary>MsgID, MarkupText: the sender's new text of a message.</summary>
        public const string MessageEdited = "MessageEdited";
        /// <summary>MsgID: the sender deleted a message.</summary>
        public const string MessageDeleted = "MessageDeleted";
        /// <summary>File: a file added to a topic.</summary>
        public const string File = "File";
    }

    /// <summary>
    /// The circle's key and what it seals. A topic message's body is 'P' and the JSON for the key
    /// messages, and 'E' and the JSON sealed with the key for all others. Sealed data is a 12-byte
    /// nonce, a 16-byte tag and the AES-256-GCM cipher text. A key is wrapped for a device with
    /// RSA-OAEP-SHA256 and its public key.
    /// </summary>
    public static class CircleCrypto
    {
        static readonly JsonSerializerSettings s_json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static byte[] NewKey()
        {
            return RandomNumberGenerator.GetBytes(32);
        }

        public static string Wrap(byte[] key, string publicKeyXml)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(publicKeyXml);
                return Convert.ToBase64String(rsa.Encrypt(key, RSAEncryptionPadding.OaepSHA256));
            }
        }

        public static byte[] Unwrap(string wrappedKey, string privateKeyXml)
        {
            using (var rsa = RSA.Create())
            {
                rsa.FromXmlString(privateKeyXml);
                return rsa.Decrypt(Convert.FromBase64String(wrappedKey), RSAEncryptionPadding.OaepSHA256);
            }
        }

        public static byte[] Seal(byte[] key, byte[] data)
        {
            var result = new byte[28 + data.Length];
            RandomNumberGenerator.Fill(result.AsSpan(0, 12));
            using (var aes = new AesGcm(key, 16))
            {
                aes.Encrypt(result.AsSpan(0, 12), data, result.AsSpan(28), result.AsSpan(12, 16));
            }
            return result;
        }

        /// <summary>Throws CryptographicException when the data was not sealed with this key.</summary>
        public static byte[] Open(byte[] key, byte[] sealedData)
        {
            var result = new byte[sealedData.Length - 28];
            using (var aes = new AesGcm(key, 16))
            {
                aes.Decrypt(sealedData.AsSpan(0, 12), sealedData.AsSpan(28), sealedData.AsSpan(12, 16), result);
            }
            return result;
        }

        /// <summary>The message as a topic message's body: sealed with the key, or in clear when key is null.</summary>
        public static byte[] ToBody(CircleMessage message, byte[] key)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, s_json));
            byte[] data = key == null ? json : Seal(key, json);
            var body = new byte[data.Length + 1];
            body[0] = (byte)(key == null ? 'P' : 'E');
            data.CopyTo(body, 1);
            return body;
        }

        /// <summary>The message in the body; null when it is sealed and key is null.</summary>
        public static CircleMessage FromBody(byte[] body, byte[] key)
        {
            byte[] data = body.AsSpan(1).ToArray();
            if (body[0] == 'E')
            {
                if (key == null)
                {
                    return null;
                }
                data = Open(key, data);
            }
            return JsonConvert.DeserializeObject<CircleMessage>(Encoding.UTF8.GetString(data));
        }
    }
}

/*
 * Wraps the chat server's registration and key-lookup calls: fetching a puzzle, posting its
 * solution together with the device's identity, and reading another user's public key. Each method
 * builds a fresh client from the injected factory and disposes it when the call ends, so the
 * methods share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Puzzles;
using MobileClient.Data.Models;
using Newtonsoft.Json;

namespace MobileClient.Messaging
{
    public class MessageHandlerBase
    {
        /// <summary>
        /// Factory invoked once per request, so no client outlives a single call.
        /// </summary>
        protected Func<IBackgroundHttpClient> CreateClient { get; }

        public MessageHandlerBase(Func<IBackgroundHttpClient> createClient)
        {
            CreateClient = createClient;
        }

        public async Task<Puzzle> GetPuzzleAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (var client = CreateClient())
            {
                var jsonString = await client.GetAsStringAsync(Constants.BaseUri + "/reg/puzzle", cancellationToken)
                    .ConfigureAwait(false);

                return JsonConvert.DeserializeObject<Puzzle>(jsonString);
            }
        }

        /// <summary>
        /// The solution goes as the JSON body, while the identity fields and the Base64Url-encoded
        /// public key go in the query string; the server's reply is read fully and returned as
        /// text.
        /// </summary>
        public async Task<string> RegisterAsync(Solution solution, string deviceId, string username, byte[] publicMessageKey, string serviceName, string serviceId)
        {
            var jsonString = JsonConvert.SerializeObject(solution);

            var publicKey = Utilities.ToBase64Url(publicMessageKey);

            var url = $"{Constants.BaseUri}/reg/register?d={deviceId}&n={username}&pk={publicKey}&sn={serviceName}&sid={serviceId}";

            var bytes = Encoding.UTF8.GetBytes(jsonString);
            var content = new MemoryStream(bytes);

            using (var client = CreateClient())
            {
                var sr = new StreamReader(await client.PostAsync(url, content, "application/json").ConfigureAwait(false));

                return await sr.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public async Task<byte[]> GetPublicKeyAsync(string username)
        {
            using (var client = CreateClient())
            {
                var url = $"{Constants.BaseUri}/chat/pk?n={username}";
                var s = await client.GetAsStringAsync(url);

                // The server answers with the key as Base64Url text, decoded here back to raw
                // bytes.
                return Utilities.DecodeBase64Url(s);
            }
        }
    }
}

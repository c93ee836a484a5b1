using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using MessagesPCL;
using Newtonsoft.Json;

namespace AzureCommsCommon
{
    /// <summary>
    /// Where the circles' cloud is: the one setting that every cloud client class reads (the
    /// phone's --server and the tests set it), and the calls they make to it.
    /// </summary>
    public static class CloudServer
    {
        public static string Address { get; set; } = "http://127.0.0.1:5100";

        static readonly HttpClient s_http = new HttpClient();

        internal static string CirclePath(dtoCircleAccess access)
        {
            return "/circles/" + Uri.EscapeDataString(access.CircleID);
        }

        /// <summary>
        /// Sends the call and returns the answer's bytes; null for a 404 when notFoundIsNull. A
        /// refusal throws CloudRefusedException, a server fault HttpRequestException.
        /// </summary>
        internal static byte[] Send(HttpMethod method, string path, dtoCircleAccess access, HttpContent content, bool notFoundIsNull = false)
        {
            using (var request = new HttpRequestMessage(method, Address.TrimEnd('/') + path) { Content = content })
            {
                if (access != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access.AccessKey);
                }
                using (var response = s_http.Send(request))
                using (var body = new MemoryStream())
                {
                    response.Content.ReadAsStream().CopyTo(body);
                    if (notFoundIsNull && response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500)
                    {
                        string message = Encoding.UTF8.GetString(body.ToArray());
                        throw new CloudRefusedException(string.IsNullOrEmpty(message) ? "The server refused the call (" + (int)response.StatusCode + ")" : message);
                    }
                    response.EnsureSuccessStatusCode();
                    return body.ToArray();
                }
            }
        }

        internal static T Call<T>(HttpMethod method, string path, dtoCircleAccess access, object value = null)
        {
            return JsonConvert.DeserializeObject<T>(CallText(method, path, access, value));
        }

        internal static string CallText(HttpMethod method, string path, dtoCircleAccess access, object value = null)
        {
            var content = value == null ? null : new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
            return Encoding.UTF8.GetString(Send(method, path, access, content));
        }
    }

    /// <summary>The server refused the call; the message is the server's.</summary>
    public class CloudRefusedException : Exception
    {
        public CloudRefusedException(string message) : base(message)
        {
        }
    }
}

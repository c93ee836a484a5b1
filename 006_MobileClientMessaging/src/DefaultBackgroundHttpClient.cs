/*
 * Wraps one HttpClient to run GET, PUT and POST requests for background transfers, passing every
 * response through a shared status check that turns any non-success code into a
 * CommonHttpResponseException. Request bodies are wrapped in ProgressStream so an optional
 * IProgress<long> can follow the upload. The streaming GET and POST also wrap the response body so
 * the caller's reads can be reported. Create hands out a separate instance with its own
 * HttpClient, and Dispose releases the client this instance owns.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;

namespace MobileClient.Messaging
{
    public class DefaultBackgroundHttpClient : IBackgroundHttpClient, IDisposable
    {
        /// <summary>
        /// Shared by every request made through this instance and released only by Dispose.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// The new instance gets its own HttpClient rather than sharing this one, so whoever calls
        /// Create must dispose it.
        /// </summary>
        public IBackgroundHttpClient Create()
        {
            return new DefaultBackgroundHttpClient();
        }

        public async Task GetAsync(string uri, CancellationToken cancellationToken = default)
        {
            // Only the status is checked here; the response body is read and dropped.
            var response = await _client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            EnsureSuccessStatusCode(response);
        }

        public Task<Stream> GetAsStreamAsync(string uri, CancellationToken cancellationToken = default) => GetAsStreamAsync(uri, null, cancellationToken);

        public async Task<Stream> GetAsStreamAsync(string uri, IProgress<long> progress, CancellationToken cancellationToken = default)
        {
            var response = await _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            EnsureSuccessStatusCode(response);
            // GetAsync returns once the headers are in, so progress is reported as the caller reads
            // the content from the network.
            return new ProgressStream(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), progress);
        }

        public async Task<string> GetAsStringAsync(string uri, CancellationToken cancellationToken = default)
        {
            var response = await _client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            EnsureSuccessStatusCode(response);
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public Task PutAsync(string uri, Stream content, CancellationToken cancellationToken = default) => PutAsync(uri, content, null, cancellationToken);

        public async Task PutAsync(string uri, Stream content, IProgress<long> progress, CancellationToken cancellationToken = default)
        {
            var progressStream = new ProgressStream(content, progress);
            var httpContent = new StreamContent(progressStream);
            // Azure Blob Storage needs this header on a Put Blob to create a block blob.
            httpContent.Headers.Add("x-ms-blob-type", "BlockBlob");
            // Taken from the caller's stream, so content must support Length; a non-seekable
            // stream throws NotSupportedException here, before any request goes out.
            httpContent.Headers.Add("Content-Length", content.Length.ToString(CultureInfo.InvariantCulture));
            var response = await _client.PutAsync(uri, httpContent, cancellationToken).ConfigureAwait(false);
            EnsureSuccessStatusCode(response);
        }

        public Task<Stream> PostAsync(string uri, Stream content, string contentType, CancellationToken cancellationToken = default) => PostAsync(uri, content, contentType, null, cancellationToken);

        public async Task<Stream> PostAsync(string uri, Stream content, string contentType, IProgress<long> progress, CancellationToken cancellationToken = default)
        {
            var progressStream = new ProgressStream(content, progress);
            var httpContent = new StreamContent(progressStream);
            httpContent.Headers.Add("Content-Type", contentType);

            var response = await _client.PostAsync(uri, httpContent, cancellationToken).ConfigureAwait(false);
            EnsureSuccessStatusCode(response);
            // The same progress receiver is used for both the request body and this response
            // stream.
            return new ProgressStream(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), progress);
        }

        private void EnsureSuccessStatusCode(HttpResponseMessage message)
        {
            if (!message.IsSuccessStatusCode)
            {
                // The exception carries the URI of the request that was sent and the HTTP status
                // code, so callers can tell which transfer failed and why.
                throw new CommonHttpResponseException(message.RequestMessage.RequestUri.ToString(), message.StatusCode);
            }
        }

        public void Dispose()
        {
            _client?.Dispose();
        }
    }
}

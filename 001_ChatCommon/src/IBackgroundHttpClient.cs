/*
 * Contract for an HTTP client that downloads and uploads by URI. Each call takes a cancellation
 * token whose default, new CancellationToken(), never cancels. The interface is IDisposable, and
 * Create returns another instance, so a single held client can produce fresh ones. The overloads
 * that take IProgress<long> report progress as long values.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Chat.Common
{
    public interface IBackgroundHttpClient : IDisposable
    {
        IBackgroundHttpClient Create();

        // Downloads
        Task GetAsync(string uri, CancellationToken cancellationToken = new CancellationToken());
        Task<Stream> GetAsStreamAsync(string uri, CancellationToken cancellationToken = new CancellationToken());
        Task<Stream> GetAsStreamAsync(string uri, IProgress<long> progress, CancellationToken cancellationToken = new CancellationToken());
        Task<string> GetAsStringAsync(string uri, CancellationToken cancellationToken = new CancellationToken());

        // Uploads
        Task PutAsync(string uri, Stream content, CancellationToken cancellationToken = new CancellationToken());
        Task PutAsync(string uri, Stream content, IProgress<long> progress, CancellationToken cancellationToken = new CancellationToken());
        /// <summary>
        /// Unlike PutAsync, PostAsync also takes a content type and returns the response body as a
        /// Stream.
        /// </summary>
        Task<Stream> PostAsync(string uri, Stream content, string contentType, CancellationToken cancellationToken = new CancellationToken());
        Task<Stream> PostAsync(string uri, Stream content, string contentType, IProgress<long> progress, CancellationToken cancellationToken = new CancellationToken());
    }
}

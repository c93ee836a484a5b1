// Stand-in for Xam.Plugin.Media's abstractions (not served): the media interface, a picked file and the
// camera options.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsPickPhotoSupported { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly Func<Stream> _open;

        public MediaFile(Func<Stream> open)
        {
            _open = open;
        }

        /// <summary>
        /// A new stream on the file at each call; the caller disposes it.
        /// </summary>
        public Stream GetStream() => _open();

        /// <summary>
        /// The file holds nothing open between GetStream calls.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

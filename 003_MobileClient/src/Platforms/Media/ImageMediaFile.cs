using System.IO;

namespace MobileClient.Platforms.Media
{
    /// <summary>
    /// The receiver reads and disposes the stream.
    /// </summary>
    public class ImageMediaFile : MediaFile
    {
        public Stream Stream { get; set; }
    }
}

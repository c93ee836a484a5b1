/*
 * A contract for asynchronously resizing image bytes within a maximum width and height.
 */
using System.Threading.Tasks;

namespace MobileClient.Platforms
{
    public interface IImageService
    {
        Task<byte[]> ResizeImageAsync(byte[] image, float maxWidth, float maxHeight);
    }
}

/*
 * A contract for asynchronously producing a QR code image stream for a URI at a requested width
 * and height.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace MobileClient.Platforms
{
    public interface IQrCodeGenerator
    {
        Task<Stream> GetQrCodeAsync(Uri uri, int width, int height);
    }
}

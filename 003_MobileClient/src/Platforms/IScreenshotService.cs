/*
 * A contract for synchronously capturing the screen as a byte array.
 */
namespace MobileClient.Platforms
{
    public interface IScreenshotService
    {
        byte[] Capture();
    }
}

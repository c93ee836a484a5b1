/*
 * A contract for placing text or raw image bytes on the clipboard.
 */
namespace MobileClient.Platforms
{
    public interface IClipboardService
    {
        void SetText(string text);
        void SetImage(byte[] image);
    }
}

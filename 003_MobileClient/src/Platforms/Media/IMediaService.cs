/*
 * A contract for picking existing media or taking a new photo, with a check for camera
 * availability.
 */
using System.Threading.Tasks;

namespace MobileClient.Platforms.Media
{
    public interface IMediaService
    {
        bool IsCameraAvailable { get; }

        Task<MediaFile> PickMediaAsync();
        Task<MediaFile> TakePhotoAsync();
    }
}

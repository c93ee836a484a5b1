// Stand-in for Xam.Plugin.Media's CrossMedia (not served): photos are picked from the phone's gallery,
// which the phone stand-in hands over as Gallery; there is no camera.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        /// <summary>
        /// Set by the phone: lets the user choose a picture and gives its path, or null when none is chosen.
        /// </summary>
        public static Func<Task<string>> Gallery { get; set; }

        class MediaImplementation : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsPickPhotoSupported => Gallery != null;

            public bool IsTakePhotoSupported => false;

            public async Task<MediaFile> PickPhotoAsync()
            {
                if (Gallery == null)
                {
                    throw new NotSupportedException("This phone has no gallery.");
                }

                var path = await Gallery();
                return path == null ? null : new MediaFile(() => File.OpenRead(path));
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromException<MediaFile>(new NotSupportedException("This phone has no camera."));
        }
    }
}

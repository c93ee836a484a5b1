using System;
using System.IO;
using Xamarin.Forms;

namespace PAClientShared
{
    public static class MasterProfileImage
    {
        /// <summary>
        /// The profile's own picture, or the default user image when it has none.
        /// </summary>
        public static ImageSource SetImageFromMpfOrDefaultUserImage(this MasterProfileSettings profile)
        {
            if (string.IsNullOrEmpty(profile.MasterProfileImageThumbnailBase64))
                return ImageSource.FromFile(WellKnownImages.DEFAULT_USER_ACTIVE);

            byte[] bytes = Convert.FromBase64String(profile.MasterProfileImageThumbnailBase64);
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }
    }
}

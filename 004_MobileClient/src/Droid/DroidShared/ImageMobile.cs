using System;
using System.IO;
using PAClientShared;

namespace DroidShared
{
    public static class ImageMobile
    {
        /// <summary>
        /// Where a thumbnail's bytes belong in the images folder: named, as the other images there
        /// are, by the MD5 of their base64 text. With relativePath, the file name alone.
        /// </summary>
        public static string GetFilePathForThumbnail(byte[] thumbnail, bool relativePath)
        {
            string fileName = HashCrc32.GetMD5ForString(Convert.ToBase64String(thumbnail));
            return relativePath ? fileName : Path.Combine(PAClientShared.ImageMobile.GetMobileMd5ImagesPath(), fileName);
        }
    }
}

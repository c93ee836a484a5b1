using System.IO;

namespace PAClientShared
{
    /// <summary>
    /// Where the device keeps images under their MD5 names (avatars, shown images). The Android
    /// project's DroidShared.ImageMobile is another class: the project that compiles Droid/, whose
    /// files import both namespaces, names this one by a global alias,
    /// &lt;Using Include="PAClientShared.ImageMobile" Alias="ImageMobile" /&gt;.
    /// </summary>
    public static class ImageMobile
    {
        public static string GetMobileMd5ImagesPath()
        {
            return Path.Combine(PrivAppConfig.BaseFolder, "md5images");
        }
    }
}

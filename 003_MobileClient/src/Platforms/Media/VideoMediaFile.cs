namespace MobileClient.Platforms.Media
{
    /// <summary>
    /// A video stays in its file; Location is the file's path.
    /// </summary>
    public class VideoMediaFile : MediaFile
    {
        public string Location { get; set; }
    }
}

namespace MobileClient.Platforms.Media
{
    /// <summary>
    /// A file the phone's camera or gallery hands over.
    /// </summary>
    public class MediaFile
    {
        public string Name { get; set; }
    }
}

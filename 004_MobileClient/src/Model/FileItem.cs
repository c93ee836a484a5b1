namespace MobileClient.Model
{
    /// <summary>
    /// A file of a topic, as the Files tab lists it.
    /// </summary>
    public class FileItem
    {
        public string FMapID { get; set; }
        public string Filename { get; set; }
    }
}

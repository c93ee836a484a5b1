namespace MobileClient.Messaging
{
    /// <summary>
    /// Data, when null, is read from the file at Location.
    /// </summary>
    public class DraftPhoto
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }

        public string Location { get; set; }
    }
}

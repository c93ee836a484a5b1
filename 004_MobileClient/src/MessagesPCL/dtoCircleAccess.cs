namespace MessagesPCL
{
    /// <summary>
    /// A device's way into a circle on the server, given when it creates or joins the circle.
    /// Every later call for the circle carries the AccessKey.
    /// </summary>
    public class dtoCircleAccess
    {
        public string CircleID { get; set; }
        public string CircleName { get; set; }
        public string MasterProfileID { get; set; }
        public string DeviceID { get; set; }
        public string AccessKey { get; set; }
    }
}

namespace MessagesPCL
{
    /// <summary>A device of a circle as the server knows it; Revoked once revoked or its member removed.</summary>
    public class dtoDevice
    {
        public string DeviceID { get; set; }
        public string MasterProfileID { get; set; }
        public string PublicKey { get; set; }
        public bool Revoked { get; set; }
    }
}

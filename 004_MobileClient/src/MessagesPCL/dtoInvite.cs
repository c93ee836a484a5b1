namespace MessagesPCL
{
    /// <summary>
    /// An invite to a circle. MasterID is set for a device invite (another device of the same user).
    /// </summary>
    public class dtoInvite
    {
        public string CircleID { get; set; }
        public string CircleName { get; set; }
        public string InviteeName { get; set; }
        public string EmailAddress { get; set; }
        public string SMSNumber { get; set; }
        public bool SendEmail { get; set; }
        public string MasterID { get; set; }
    }
}

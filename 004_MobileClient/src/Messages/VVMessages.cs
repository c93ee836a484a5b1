using System.Collections.Generic;
using PAClientShared;

namespace MobileClient.Messages
{
    /// <summary>
    /// What the app's MessagingCenter messages carry; sent under a VVMEvents name.
    /// </summary>
    public class VVMessages
    {
        public string String1 { get; set; }
        public string String2 { get; set; }
        public int Int1 { get; set; }
        public dtoResult DTO { get; set; }
        public string AppID { get; set; }
        public List<string> TopicsAffected { get; set; }
        public string MasterProfileId { get; set; }
        public string TargetMsgId { get; set; }
    }
}

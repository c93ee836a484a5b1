using System;

namespace MessagesPCL
{
    /// <summary>
    /// One message of a circle's topic. Sequence numbers start at 1 and follow the order the
    /// server took the messages in; Body is kept as the device gave it.
    /// </summary>
    public class dtoTopicMessage
    {
        public long Sequence { get; set; }
        public string FromDeviceID { get; set; }
        public DateTime SentUTC { get; set; }
        public byte[] Body { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace MobileClient.Messaging
{
    /// <summary>
    /// A message as composed, before it is stored and sent.
    /// </summary>
    public class DraftMessage
    {
        public string Message { get; set; }

        public List<DraftPhoto> Photos { get; set; } = new List<DraftPhoto>();

        public bool HasKeyedUser { get; set; }

        public bool HasMessageOrPhotos => !string.IsNullOrEmpty(Message) || Photos.Any();
    }
}

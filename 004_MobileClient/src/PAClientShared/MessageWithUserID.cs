using System;
using System.Collections.Generic;
using MessagesPCL;

namespace PAClientShared
{
    /// <summary>
    /// A message of a topic as the device keeps it: a chat message, or a comment on a file
    /// (FileMapID set), with the member who sent it.
    /// </summary>
    public class MessageWithUserID
    {
        /// <summary>The types a topic's chat shows.</summary>
        public static List<int> ChatStreamRelatedMessageTypes => new List<int> { MessageTypes.TextMessage, MessageTypes.ImagMessageBase64Encoded };

        /// <summary>The types a file's comments show.</summary>
        public static List<int> DocCommentMessageTypes => new List<int> { MessageTypes.TextMessage, MessageTypes.ImagMessageBase64Encoded };

        public string MsgID { get; set; }
        public string TopicID { get; set; }
        public int MessageType { get; set; }
        public MessageSubTypes SubType { get; set; }
        /// <summary>The text; for an image message, the file-map id of the image's file.</summary>
        public string MarkupText { get; set; } = string.Empty;
        public string Base64Data { get; set; } = string.Empty;
        /// <summary>The file a comment belongs to; empty for the topic's chat.</summary>
        public string FileMapID { get; set; } = string.Empty;
        public string ParentMsgID { get; set; } = string.Empty;
        public string ReplyToMsgID { get; set; } = string.Empty;
        /// <summary>The sender's MasterProfileID.</summary>
        public string UserID { get; set; }
        public DateTime SentUTC { get; set; }
        public DateTime? EditedUTC { get; set; }
        public bool Deleted { get; set; }
    }

    public class MessagesChangedEventArgs : EventArgs
    {
        public string AppID { get; set; }
        public List<string> TopicsAffected { get; set; }
    }

    public class ProfileUpdatedEventArgs : EventArgs
    {
        public string AppID { get; set; }
        public string MasterProfileID { get; set; }
    }

    public class SystemInternalInfoEventArgs : EventArgs
    {
        public string AppID { get; set; }
        public string Text { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using MessagesPCL;
using MobileClient.Controls.CCV4;
using MobileClient.Model;

namespace PAClientShared
{
    /// <summary>What the chat and file screens ask of a circle's messages and files.</summary>
    public static class UserInterfaceShared
    {
        /// <summary>Sends a message to the topic: in its chat, or with fileMapID set, as a comment on that file.</summary>
        public static dtoResult SendMarkupTextMessage(int messageType, MessageSubTypes subType, PrivAppHost host, string markupText, string topicID, string fileMapID, string parentMsgID, string replyToMsgID)
        {
            return host.SendMessage(new MessageWithUserID
            {
                TopicID = topicID,
                MessageType = messageType,
                SubType = subType,
                MarkupText = markupText,
                FileMapID = fileMapID,
                ParentMsgID = parentMsgID,
                ReplyToMsgID = replyToMsgID,
            });
        }

        public static MessageSubTypes GetMsgSubType(ChatHostType hostType)
        {
            return hostType == ChatHostType.FILE_LEVEL ? MessageSubTypes.FILE_LEVEL_COMMENT : MessageSubTypes.Chat;
        }

        /// <summary>True only for a message row of the current user's own.</summary>
        public static bool CanEditDeleteMessage(ChatEntryForJS entry, PrivAppHost host)
        {
            return entry != null && host != null && entry.ClientEntryType == EntryTypeEnum.Basic && host.CanEditDeleteMessage(entry.MsgID);
        }

        /// <summary>The topic's files as the Files tab lists them.</summary>
        public static List<FileItem> GetTopicFiles(PrivAppHost host, string topicID)
        {
            return host.FileMapManager.GetFilesForTopic(topicID).Select(f => new FileItem { FMapID = f.FMapID, Filename = f.FileName }).ToList();
        }
    }
}

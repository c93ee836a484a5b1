using System;
using System.Collections.Generic;
using System.Linq;
using MessagesPCL;
using MobileClient.Controls.CCV4;

namespace PAClientShared
{
    /// <summary>
    /// A chat control's rows for one circle: the messages last read from the host's store as
    /// chat entries, with the sender's name and avatar, the time, and a divider before each day,
    /// plus the information lines shown since.
    /// </summary>
    public class ClientSideMessageCache
    {
        List<MessageWithUserID> m_messages = new List<MessageWithUserID>();
        readonly List<MessageWithUserID> m_infoLines = new List<MessageWithUserID>();

        public ClientSideMessageCache(PrivAppHost host)
        {
            Host = host;
        }

        public PrivAppHost Host { get; }

        /// <summary>A new list each time it changes.</summary>
        public List<ChatEntryForJS> CurrentMessages { get; private set; } = new List<ChatEntryForJS>();

        /// <summary>Reads the topic's messages of those types and subtypes under that file and parent (empty for the topic's chat).</summary>
        public void GetChatEntriesFromDb(string topicID, List<int> types, ElapsedTimer et, string fileMapID, string parentMsgID, List<MessageSubTypes> subTypes)
        {
            m_messages = Host.GetMessages(topicID, types, fileMapID, parentMsgID, subTypes);
            et?.ElapsedMs("GetMessages");
            Build();
        }

        /// <summary>Gives the member's rows their new name and avatar; changedMsgIDs gets those rows' ids.</summary>
        public void UpdateMessagesWithNewUserDetails(string masterProfileID, List<string> changedMsgIDs)
        {
            changedMsgIDs.AddRange(m_messages.Where(m => m.UserID.EqualsInsensitive(masterProfileID)).Select(m => m.MsgID));
            Build();
        }

        /// <summary>Adds a line of information to the rows, kept until the cache goes.</summary>
        public void ShowSystemInternalInfoMessage(string text)
        {
            m_infoLines.Add(new MessageWithUserID
            {
                MsgID = Guid.NewGuid().ToString(),
                MessageType = MessageTypes.TextMessage,
                SubType = MessageSubTypes.SYSTEM_INTERNAL_LOG_ENTRY,
                MarkupText = text,
                SentUTC = DateTime.UtcNow,
            });
            Build();
        }

        /// <summary>Saves the new text of one of the current user's messages.</summary>
        public dtoResult SaveEditedMessage(PrivAppHost host, string topicID, ChatHostType hostType, string fileMapID, string markupText, string msgID)
        {
            return UserInterfaceShared.CanEditDeleteMessage(Entry(msgID), host) ? host.EditMessage(msgID, markupText) : NotYours();
        }

        public dtoResult MarkMessageDeleted(PrivAppHost host, string topicID, ChatHostType hostType, string fileMapID, string msgID)
        {
            return UserInterfaceShared.CanEditDeleteMessage(Entry(msgID), host) ? host.DeleteMessage(msgID) : NotYours();
        }

        static dtoResult NotYours()
        {
            return new dtoResult { MessageText = PrivAppHost.NOT_YOUR_MESSAGE };
        }

        ChatEntryForJS Entry(string msgID)
        {
            return CurrentMessages.FirstOrDefault(e => e.MsgID == msgID);
        }

        void Build()
        {
            var rows = new List<ChatEntryForJS>();
            DateTime? day = null;
            foreach (var message in m_messages.Concat(m_infoLines).OrderBy(m => m.SentUTC))
            {
                var local = message.SentUTC.ToLocalTime();
                if (day != local.Date)
                {
                    day = local.Date;
                    rows.Add(new ChatEntryForJS { MsgID = "day-" + local.ToString("yyyy-MM-dd"), ClientEntryType = EntryTypeEnum.Divider, MarkupText = local.ToString("D") });
                }
                var profile = message.UserID == null ? null : Host.PeerCache.GetMasterProfileByID(message.UserID);
                rows.Add(new ChatEntryForJS
                {
                    MsgID = message.MsgID,
                    MarkupText = message.MarkupText,
                    Base64Data = message.Base64Data,
                    MessageType = message.MessageType,
                    ClientEntryType = EntryTypeEnum.Basic,
                    UserName = profile == null ? string.Empty : profile.MasterProfileDisplayName.NotNullEmpty() ? profile.MasterProfileDisplayName : profile.MasterProfileUserName,
                    avatarPath = AvatarPath(profile),
                    MessageHeaderDateTime = local.ToString("t"),
                });
            }
            CurrentMessages = rows;
        }

        static string AvatarPath(MasterProfileSettings profile)
        {
            var platform = ClientShared.Instance.PlatformSpecificHandler;
            string path = profile == null ? string.Empty : platform?.GetAvatarPathForMasterProfile(profile) ?? string.Empty;
            return path.NotNullEmpty() ? path : platform?.GetThumbnailPlatformPathForImageFile(WellKnownImages.DEFAULT_USER_ACTIVE, false) ?? string.Empty;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MessagesPCL;

namespace PAClientShared
{
    // A circle's messages. Each goes out as a topic message like any other change, and every
    // device keeps what it applies in its store. Only a message's sender can edit or delete it;
    // a device ignores an edit or deletion sent by anyone else.
    public partial class PrivAppHost
    {
        public const string MESSAGES_FILE = "messages.json";
        public const string NOT_YOUR_MESSAGE = "Only your own messages can be edited or deleted";

        MessageStore m_store;
        // What the changes applied since the last RaiseMessageEvents touched.
        readonly HashSet<string> m_topicsChanged = new HashSet<string>();
        readonly List<string> m_profilesChanged = new List<string>();
        readonly List<PaQueryResultEntry> m_fromOtherDevices = new List<PaQueryResultEntry>();

        /// <summary>Raised with MessagesChangedEventArgs when messages or files of topics changed.</summary>
        public event EventHandler MessagesChanged;
        /// <summary>Raised with ProfileUpdatedEventArgs when a member's profile changed.</summary>
        public event EventHandler ProfileUpdated;
        /// <summary>Raised with SystemInternalInfoEventArgs for a line the chat shows as information.</summary>
        public event EventHandler SystemInternalInfo;

        internal MessageStore Store => LazyInitializer.EnsureInitialized(ref m_store, () => MessageStore.Load(Path.Combine(FolderPath, MESSAGES_FILE)));

        /// <summary>Sends the message to the topic; the sender and time are set here.</summary>
        public dtoResult SendMessage(MessageWithUserID message)
        {
            message.MsgID = Guid.NewGuid().ToString();
            return Change(new CircleMessage { Kind = CircleMessageKinds.Message, Message = message });
        }

        /// <summary>True only for the current user's own messages that are not deleted.</summary>
        public bool CanEditDeleteMessage(string msgID)
        {
            var message = GetMessageByID(msgID);
            return message != null && !message.Deleted && message.UserID.EqualsInsensitive(PeerCache.CurrentUserMasterProfileID);
        }

        public dtoResult EditMessage(string msgID, string markupText)
        {
            return CanEditDeleteMessage(msgID)
                ? Change(new CircleMessage { Kind = CircleMessageKinds.MessageEdited, MsgID = msgID, MarkupText = markupText })
                : new dtoResult { MessageText = NOT_YOUR_MESSAGE };
        }

        public dtoResult DeleteMessage(string msgID)
        {
            return CanEditDeleteMessage(msgID)
                ? Change(new CircleMessage { Kind = CircleMessageKinds.MessageDeleted, MsgID = msgID })
                : new dtoResult { MessageText = NOT_YOUR_MESSAGE };
        }

        /// <summary>The message with that id, deleted or not, or null.</summary>
        public MessageWithUserID GetMessageByID(string msgID)
        {
            var store = Store;
            lock (store)
            {
                return store.Find(msgID);
            }
        }

        /// <summary>
        /// The topic's messages that are not deleted, of those types and subtypes, under that file
        /// and parent message (empty for none), oldest first.
        /// </summary>
        public List<MessageWithUserID> GetMessages(string topicID, List<int> types, string fileMapID, string parentMsgID, List<MessageSubTypes> subTypes)
        {
            var store = Store;
            lock (store)
            {
                return store.Messages.Where(m => !m.Deleted && m.TopicID.EqualsInsensitive(topicID) && types.Contains(m.MessageType) && subTypes.Contains(m.SubType)
                        && (m.FileMapID ?? "").EqualsInsensitive(fileMapID ?? "") && (m.ParentMsgID ?? "").EqualsInsensitive(parentMsgID ?? ""))
                    .OrderBy(m => m.SentUTC).ToList();
            }
        }

        /// <summary>The chat's text messages holding the text, whatever its case, newest first.</summary>
        public List<PaQueryResultEntry> FindMessages(string text)
        {
            var store = Store;
            lock (store)
            {
                return store.Messages.Where(m => !m.Deleted && m.MessageType == MessageTypes.TextMessage && m.SubType == MessageSubTypes.Chat
                        && text.NotNullEmpty() && m.MarkupText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderByDescending(m => m.SentUTC).Select(ToResultEntry).ToList();
            }
        }

        /// <summary>Messages that came from other devices since the topic was last opened.</summary>
        public int GetUnreadCountForTopic(string topicID)
        {
            var store = Store;
            lock (store)
            {
                return store.Unread.TryGetValue(topicID ?? "", out int count) ? count : 0;
            }
        }

        public int GetUnreadCountForCircle()
        {
            var store = Store;
            lock (store)
            {
                return store.Unread.Values.Sum();
            }
        }

        public void ResetUnreadCount(string topicID)
        {
            var store = Store;
            lock (store)
            {
                store.Changed |= store.Unread.Remove(topicID ?? "");
            }
            Save();
        }

        /// <summary>Applies a message kind to the store (under the host's lock); false, as these change no settings.</summary>
        bool ApplyMessage(CircleMessage change)
        {
            var store = Store;
            lock (store)
            {
                switch (change.Kind)
                {
                    case CircleMessageKinds.Message:
                        var message = change.Message;
                        if (store.Find(message.MsgID) != null)
                        {
                            return false;
                        }
                        message.UserID = change.FromMasterProfileID;
                        message.SentUTC = change.SentUTC;
                        store.Messages.Add(message);
                        m_topicsChanged.Add(message.TopicID);
                        if (change.FromDeviceID != null && change.FromDeviceID != Data.Access?.DeviceID)
                        {
                            store.Unread[message.TopicID] = (store.Unread.TryGetValue(message.TopicID, out int count) ? count : 0) + 1;
                            if (message.SubType == MessageSubTypes.Chat)
                            {
                                m_fromOtherDevices.Add(ToResultEntry(message));
                            }
                        }
                        break;
                    case CircleMessageKinds.MessageEdited:
                    case CircleMessageKinds.MessageDeleted:
                        var known = store.Find(change.MsgID);
                        if (known == null || !known.UserID.EqualsInsensitive(change.FromMasterProfileID))
                        {
                            return false;
                        }
                        if (change.Kind == CircleMessageKinds.MessageDeleted)
                        {
                            known.Deleted = true;
                        }
                        else
                        {
                            known.MarkupText = change.MarkupText;
                            known.EditedUTC = change.SentUTC;
                        }
                        m_topicsChanged.Add(known.TopicID);
                        break;
                    case CircleMessageKinds.File:
                        if (store.FindFile(change.File.FMapID) != null)
                        {
                            return false;
                        }
                        change.File.UserID = change.FromMasterProfileID;
                        store.Files.Add(change.File);
                        m_topicsChanged.Add(change.File.TopicID);
                        break;
                    default:
                        return false;
                }
                store.Changed = true;
            }
            return false;
        }

        /// <summary>Raises the events for what the changes applied since the last call touched, and hands new chat messages from other devices to the notification hub.</summary>
        void RaiseMessageEvents()
        {
            List<string> topics, profiles;
            List<PaQueryResultEntry> fresh;
            lock (m_lock)
            {
                topics = m_topicsChanged.ToList();
                profiles = new List<string>(m_profilesChanged);
                fresh = new List<PaQueryResultEntry>(m_fromOtherDevices);
                m_topicsChanged.Clear();
                m_profilesChanged.Clear();
                m_fromOtherDevices.Clear();
            }
            if (topics.Count > 0)
            {
                MessagesChanged?.Invoke(this, new MessagesChangedEventArgs { AppID = AppID, TopicsAffected = topics });
            }
            profiles.ForEach(id => ProfileUpdated?.Invoke(this, new ProfileUpdatedEventArgs { AppID = AppID, MasterProfileID = id }));
            fresh.ForEach(NotificationHubGlobal.Instance.Add);
        }

        void RaiseSystemInternalInfo(string text)
        {
            SystemInternalInfo?.Invoke(this, new SystemInternalInfoEventArgs { AppID = AppID, Text = text });
        }

        PaQueryResultEntry ToResultEntry(MessageWithUserID message)
        {
            var from = PeerCache.GetMasterProfileByID(message.UserID);
            bool image = message.MessageType == MessageTypes.ImagMessageBase64Encoded;
            return new PaQueryResultEntry
            {
                paqre_AppID = AppID,
                paqre_TopicID = message.TopicID,
                paqre_SourceMsgID = message.MsgID,
                paqre_CircleName = Settings.DisplayName,
                paqre_TopicName = GetMergedTopicByID(message.TopicID)?.PrivateSettings.Name ?? string.Empty,
                paqre_FromName = from?.MasterProfileDisplayName ?? string.Empty,
                paqre_Text = image ? Store.FindFile(message.MarkupText)?.FileName ?? string.Empty : message.MarkupText,
                paqre_SentUTC = message.SentUTC,
            };
        }
    }
}

/*
 * Keeps one circle's messages, file records and unread counts as a single JSON document. Load
 * reads the document or starts empty, callers edit the lists and set Changed, and Save writes the
 * file only when Changed is set.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PAClientShared
{
    /// <summary>
    /// A circle's messages, its file map and the unread counts by topic, kept in
    /// circles/&lt;AppID&gt;/messages.json. Callers lock the store while they use it.
    /// </summary>
    internal class MessageStore
    {
        public List<MessageWithUserID> Messages { get; set; } = new List<MessageWithUserID>();
        public List<GlobalFileRecord> Files { get; set; } = new List<GlobalFileRecord>();
        public Dictionary<string, int> Unread { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Left out of the JSON, so every loaded store starts unchanged.
        /// </summary>
        [JsonIgnore]
        public bool Changed { get; set; }

        public static MessageStore Load(string path)
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<MessageStore>(File.ReadAllText(path)) : new MessageStore();
        }

        public void Save(string path)
        {
            if (Changed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(this));
                // Cleared after writing, so a second Save without new edits writes nothing.
                Changed = false;
            }
        }

        public MessageWithUserID Find(string msgID)
        {
            return Messages.Find(m => m.MsgID == msgID);
        }

        public GlobalFileRecord FindFile(string fmapID)
        {
            // File map ids match ignoring case, while Find compares message ids exactly.
            return Files.Find(f => f.FMapID.EqualsInsensitive(fmapID));
        }
    }
}

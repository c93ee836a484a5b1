using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AzureCommsCommon;
using MessagesPCL;

namespace PAClientShared
{
    /// <summary>A file of a topic, as every device of the circle knows it.</summary>
    public class GlobalFileRecord
    {
        /// <summary>The file's id in the file map; the name of its sealed bytes in the cloud.</summary>
        public string FMapID { get; set; }
        public string TopicID { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        /// <summary>The MasterProfileID of the member whose device added it.</summary>
        public string UserID { get; set; }
        public DateTime AddedUTC { get; set; }

        /// <summary>Where the file's viewing copy is, or will be, on this device.</summary>
        public string GetLocalFullPath(PrivAppHost host)
        {
            return Path.Combine(host.FolderPath, "view", FMapID, FileName);
        }

        public GlobalFileRecord Copy()
        {
            return (GlobalFileRecord)MemberwiseClone();
        }
    }

    /// <summary>How much of the circle's files this device holds.</summary>
    public class FileSyncInfo
    {
        public long PeerBytesDownloaded { get; set; }
        public long PeerBytesTotal { get; set; }
    }

    /// <summary>A circle's file map: its files' records, and which of them this device holds.</summary>
    public class FileMapManager
    {
        readonly PrivAppHost m_host;

        internal FileMapManager(PrivAppHost host)
        {
            m_host = host;
        }

        public FileSyncInfo SyncInfo
        {
            get
            {
                var files = AllFiles();
                return new FileSyncInfo
                {
                    PeerBytesTotal = files.Sum(f => f.FileSize),
                    PeerBytesDownloaded = files.Where(f => File.Exists(m_host.SealedPath(f.FMapID))).Sum(f => f.FileSize),
                };
            }
        }

        /// <summary>A copy of the file's record, or null.</summary>
        public GlobalFileRecord GetCopyOfGlobalFileRecordFromFMAP(string fmapID)
        {
            return m_host.GetGlobalFileRecordFromFMAP(fmapID)?.Copy();
        }

        /// <summary>Copies of the topic's files' records, in the order they were added.</summary>
        public List<GlobalFileRecord> GetFilesForTopic(string topicID)
        {
            return AllFiles().Where(f => f.TopicID.EqualsInsensitive(topicID)).ToList();
        }

        List<GlobalFileRecord> AllFiles()
        {
            var store = m_host.Store;
            lock (store)
            {
                return store.Files.Select(f => f.Copy()).ToList();
            }
        }
    }

    // A circle's files. A file placed in a topic's folder (TopicFolder) is sealed with the
    // circle's key, put in the cloud under its file-map id and made known to every device by a
    // topic message; an image also goes to the topic's chat. Another device fetches the sealed
    // bytes when the file is first asked for, and opens them into a viewing copy.
    public partial class PrivAppHost
    {
        const int PICKUP_MS = 1000;
        static readonly string[] s_imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif" };

        FileMapManager m_fileMap;
        readonly ConcurrentDictionary<string, bool> m_fetching = new ConcurrentDictionary<string, bool>();

        public FileMapManager FileMapManager => LazyInitializer.EnsureInitialized(ref m_fileMap, () => new FileMapManager(this));

        /// <summary>The folder whose files this device adds to the topic: circles/&lt;AppID&gt;/topics/&lt;TopicID&gt;.</summary>
        public string TopicFolder(string topicID)
        {
            return Path.Combine(FolderPath, "topics", topicID);
        }

        /// <summary>The file's record, or null.</summary>
        public GlobalFileRecord GetGlobalFileRecordFromFMAP(string fmapID)
        {
            var store = Store;
            lock (store)
            {
                return store.FindFile(fmapID);
            }
        }

        /// <summary>
        /// True when the file's bytes are on this device. Otherwise, with wait, fetches them now;
        /// without, starts fetching them and returns false.
        /// </summary>
        public bool EnsureFileAvailableLocally(dtoResult result, GlobalFileRecord record, bool wait)
        {
            if (File.Exists(SealedPath(record.FMapID)))
            {
                result.Result = true;
                return true;
            }
            if (wait)
            {
                return Fetch(record, result);
            }
            // One fetch of a file at a time, however often it is asked for.
            if (m_fetching.TryAdd(record.FMapID, true))
            {
                Task.Run(() => Fetch(record, new dtoResult())).ContinueWith(t => m_fetching.TryRemove(record.FMapID, out _));
            }
            result.MessageText = "The file is not on this device yet";
            return false;
        }

        /// <summary>Opens the file's bytes into its viewing copy (again when fresh), fetching them first if needed; isExternal is false, as the copy is in the circle's folder.</summary>
        public dtoResult PrepareChannelFileForReadOnlyView(string fmapID, bool fresh, out string path, out bool isExternal)
        {
            var result = new dtoResult();
            path = string.Empty;
            isExternal = false;
            var record = GetGlobalFileRecordFromFMAP(fmapID);
            if (record == null)
            {
                result.MessageText = "The circle has no such file";
                return result;
            }
            if (!EnsureFileAvailableLocally(result, record, true))
            {
                return result;
            }
            path = record.GetLocalFullPath(this);
            if (fresh || !File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, CircleCrypto.Open(CircleKey, File.ReadAllBytes(SealedPath(fmapID))));
            }
            result.Result = true;
            return result;
        }

        internal string SealedPath(string fmapID)
        {
            return Path.Combine(FolderPath, "files", fmapID);
        }

        bool Fetch(GlobalFileRecord record, dtoResult result)
        {
            try
            {
                var bytes = ClientShared.Instance.FileTransfer.GetFile(Data.Access, record.FMapID);
                if (bytes == null)
                {
                    result.MessageText = "The file is not in the cloud yet";
                    return false;
                }
                string path = SealedPath(record.FMapID), part = path + "." + Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(part, bytes);
                File.Move(part, path, true);
                result.Result = true;
                RaiseSyncStatusChanged();
            }
            catch (Exception ex) when (ex is CloudRefusedException || ex is HttpRequestException)
            {
                Logging.LogExceptionSetErrorMessage(log, result, ex, "The file cannot be fetched");
            }
            return result.Result;
        }

        void FileLoop(CancellationToken stop)
        {
            while (!stop.WaitHandle.WaitOne(PICKUP_MS))
            {
                try
                {
                    if (CircleKey != null)
                    {
                        PickUpFiles();
                    }
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        /// <summary>Adds each file that has rested a second in a topic's folder.</summary>
        void PickUpFiles()
        {
            foreach (var topic in GetMergedTopics())
            {
                string folder = TopicFolder(topic.PublicSettings.ID);
                Directory.CreateDirectory(folder);
                foreach (var file in Directory.GetFiles(folder).Where(f => File.GetLastWriteTimeUtc(f) < DateTime.UtcNow.AddSeconds(-1)))
                {
                    AddFile(topic.PublicSettings.ID, file);
                }
            }
        }

        void AddFile(string topicID, string path)
        {
            byte[] plain = File.ReadAllBytes(path);
            var record = new GlobalFileRecord { FMapID = Guid.NewGuid().ToString(), TopicID = topicID, FileName = Path.GetFileName(path), FileSize = plain.Length, AddedUTC = DateTime.UtcNow };
            byte[] sealedBytes = CircleCrypto.Seal(CircleKey, plain);
            try
            {
                ClientShared.Instance.FileTransfer.PutFile(Data.Access, record.FMapID, sealedBytes);
            }
            catch (Exception ex) when (ex is CloudRefusedException || ex is HttpRequestException)
            {
                log.WarnFormat("{0} cannot be added yet: {1}", path, ex.Message);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SealedPath(record.FMapID)));
            File.WriteAllBytes(SealedPath(record.FMapID), sealedBytes);
            var sent = Change(new CircleMessage { Kind = CircleMessageKinds.File, File = record });
            if (!sent.Result)
            {
                log.WarnFormat("{0} cannot be added yet: {1}", path, sent.MessageText);
                return;
            }
            string view = record.GetLocalFullPath(this);
            Directory.CreateDirectory(Path.GetDirectoryName(view));
            File.Move(path, view, true);
            if (s_imageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
            {
                SendMessage(new MessageWithUserID
                {
                    TopicID = topicID,
                    MessageType = MessageTypes.ImagMessageBase64Encoded,
                    SubType = MessageSubTypes.Chat,
                    MarkupText = record.FMapID,
                    Base64Data = Convert.ToBase64String(plain),
                });
            }
        }
    }
}

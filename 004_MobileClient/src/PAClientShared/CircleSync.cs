using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using AzureCommsCommon;
using MessagesPCL;
using Newtonsoft.Json;

namespace PAClientShared
{
    // How a circle keeps in step across its devices. Each change is published as a topic message
    // sealed with the circle's key, and every device applies the circle's messages in the server's
    // order, its own included, keeping the sequence number of the last one it applied. A device
    // that joined asks for the key in clear; a member device that reads the request wraps the key
    // for the public key the server holds for that device, so the server never holds the key in a
    // form it can open.
    public partial class PrivAppHost
    {
        static readonly IPALog log = Logging.GetClassLogger("PrivAppHost");

        const int POLL_SECONDS = 25;
        const int RETRY_MS = 5000;

        readonly object m_lock = new object();
        byte[] m_key;
        CancellationTokenSource m_stopSync;
        Task m_syncLoops = Task.CompletedTask;
        bool m_announce;

        /// <summary>The circle's key, or null while this device waits for it.</summary>
        internal byte[] CircleKey
        {
            get
            {
                if (m_key == null && Data.WrappedCircleKey != null)
                {
                    m_key = CircleCrypto.Unwrap(Data.WrappedCircleKey, ClientShared.Instance.DevicePrivateKey);
                }
                return m_key;
            }
        }

        internal void Save()
        {
            lock (m_lock)
            {
                Directory.CreateDirectory(FolderPath);
                File.WriteAllText(Path.Combine(FolderPath, CIRCLE_FILE), JsonConvert.SerializeObject(Data, Formatting.Indented));
                if (m_store != null)
                {
                    lock (m_store)
                    {
                        m_store.Save(Path.Combine(FolderPath, MESSAGES_FILE));
                    }
                }
            }
        }

        /// <summary>Sends the change to the circle's devices, then applies it here.</summary>
        internal dtoResult Change(CircleMessage change)
        {
            if (CircleKey == null)
            {
                return new dtoResult { MessageText = "The circle's key has not reached this device yet" };
            }
            var result = Publish(change, CircleKey);
            if (result.Result)
            {
                bool changed;
                lock (m_lock)
                {
                    changed = Apply(change);
                    Save();
                }
                if (changed)
                {
                    RaiseSettingsUpdated();
                }
                RaiseMessageEvents();
            }
            return result;
        }

        /// <summary>Publishes the message sealed with the key, or in clear when the key is null.</summary>
        internal dtoResult Publish(CircleMessage message, byte[] key)
        {
            var result = new dtoResult();
            message.FromMasterProfileID = Data.Access.MasterProfileID;
            message.SentUTC = DateTime.UtcNow;
            try
            {
                ClientShared.Instance.TopicSubscription.Publish(Data.Access, CircleCrypto.ToBody(message, key));
                result.Result = true;
            }
            catch (CloudRefusedException ex)
            {
                result.MessageText = ex.Message;
            }
            catch (HttpRequestException ex)
            {
                Logging.LogExceptionSetErrorMessage(log, result, ex, "The circle service cannot be reached");
            }
            return result;
        }

        internal void StartSync()
        {
            if (Data.Access == null)
            {
                return;
            }
            var stop = new CancellationTokenSource();
            m_stopSync = stop;
            m_syncLoops = Task.WhenAll(Task.Factory.StartNew(() => SyncLoop(stop.Token), TaskCreationOptions.LongRunning),
                Task.Factory.StartNew(() => FileLoop(stop.Token), TaskCreationOptions.LongRunning));
        }

        /// <summary>Stops the sync; what a receive under way brings is dropped. The task ends when the sync's loops have.</summary>
        internal Task StopSync()
        {
            m_stopSync?.Cancel();
            return m_syncLoops;
        }

        void SyncLoop(CancellationToken stop)
        {
            // How far a device still without the key has looked for the answer to its request.
            long scanned = 0;
            while (!stop.IsCancellationRequested)
            {
                try
                {
                    var batch = ClientShared.Instance.TopicSubscription.Receive(Data.Access, CircleKey == null ? scanned : Data.LastSequence, POLL_SECONDS);
                    if (stop.IsCancellationRequested || batch.Count == 0)
                    {
                        continue;
                    }
                    if (CircleKey == null)
                    {
                        scanned = batch.Last().Sequence;
                        TakeKey(batch);
                    }
                    else
                    {
                        ApplyBatch(batch);
                    }
                }
                catch (CloudRefusedException ex)
                {
                    // The device was revoked or its member removed: nothing more comes to it.
                    log.WarnFormat("{0} stops syncing: {1}", AppID, ex.Message);
                    RaiseSyncStatusChanged();
                    RaiseSystemInternalInfo("This device gets no more changes of the circle: " + ex.Message);
                    return;
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                    stop.WaitHandle.WaitOne(RETRY_MS);
                }
            }
        }

        /// <summary>Keeps the key from a member device's answer to this device's request, if the batch holds one.</summary>
        void TakeKey(List<dtoTopicMessage> batch)
        {
            var grant = batch.Select(Read).FirstOrDefault(m => m?.Kind == CircleMessageKinds.KeyGrant && m.ToDeviceID == Data.Access.DeviceID);
            if (grant != null)
            {
                lock (m_lock)
                {
                    Data.WrappedCircleKey = grant.WrappedKey;
                    Save();
                }
                m_announce = true;
            }
        }

        void ApplyBatch(List<dtoTopicMessage> batch)
        {
            var asking = new HashSet<string>();
            bool changed = false;
            lock (m_lock)
            {
                foreach (var received in batch)
                {
                    var message = Read(received);
                    if (message != null)
                    {
                        message.FromDeviceID = received.FromDeviceID;
                    }
                    if (message?.Kind == CircleMessageKinds.KeyRequest)
                    {
                        asking.Add(received.FromDeviceID);
                    }
                    else if (message?.Kind == CircleMessageKinds.KeyGrant)
                    {
                        asking.Remove(message.ToDeviceID);
                    }
                    else if (message != null)
                    {
                        changed |= Apply(message);
                    }
                    Data.LastSequence = received.Sequence;
                }
                Save();
            }
            asking.Remove(Data.Access.DeviceID);
            GrantKey(asking);
            if (m_announce)
            {
                // A device that joined with a person's invite makes its member known.
                m_announce = false;
                if (!GetActiveCircleMembersMasterProfileIDs().Contains(Data.Access.MasterProfileID, true))
                {
                    Change(new CircleMessage { Kind = CircleMessageKinds.Member, MasterProfileID = Data.Access.MasterProfileID });
                }
            }
            RaiseSyncStatusChanged();
            if (changed)
            {
                RaiseSettingsUpdated();
            }
            RaiseMessageEvents();
        }

        /// <summary>The message, or null when this device cannot read it.</summary>
        CircleMessage Read(dtoTopicMessage received)
        {
            try
            {
                return CircleCrypto.FromBody(received.Body, CircleKey);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is JsonException || ex is ArgumentException)
            {
                log.WarnFormat("{0} message {1} cannot be read: {2}", AppID, received.Sequence, ex.Message);
                return null;
            }
        }

        /// <summary>Sends the key to each asking device still in the circle, wrapped for the public key the server holds for it.</summary>
        void GrantKey(HashSet<string> asking)
        {
            if (asking.Count == 0)
            {
                return;
            }
            foreach (var device in GetDevices().Where(d => !d.Revoked && asking.Contains(d.DeviceID)))
            {
                Publish(new CircleMessage { Kind = CircleMessageKinds.KeyGrant, ToDeviceID = device.DeviceID, WrappedKey = CircleCrypto.Wrap(CircleKey, device.PublicKey) }, null);
            }
        }

        /// <summary>Applies a change to the circle; applied again, it leaves the circle as it was. True when the circle's settings, topics or members changed.</summary>
        internal bool Apply(CircleMessage change)
        {
            switch (change.Kind)
            {
                case CircleMessageKinds.Settings:
                    Data.Settings.DisplayName = change.Settings.DisplayName;
                    Data.Settings.Description = change.Settings.Description;
                    Data.Settings.DateCreatedUTC = change.Settings.DateCreatedUTC;
                    return true;
                case CircleMessageKinds.Topic:
                    lock (Data.Topics)
                    {
                        var known = GetMergedTopicByID(change.Topic.PublicSettings.ID);
                        if (known != null)
                        {
                            known.PrivateSettings.Name = change.Topic.PrivateSettings.Name;
                        }
                        else
                        {
                            Data.Topics.Add(change.Topic);
                        }
                    }
                    return true;
                case CircleMessageKinds.TopicMembers:
                    lock (Data.Topics)
                    {
                        var members = GetMergedTopicByID(change.TopicID)?.PublicSettings.Members;
                        members?.AddRange(change.MemberIDs.Where(id => !members.Contains(id, true)).ToList());
                    }
                    return true;
                case CircleMessageKinds.Profile:
                    lock (PeerCache.Profiles)
                    {
                        PeerCache.Profiles.RemoveAll(p => p.MasterProfileID.EqualsInsensitive(change.Profile.MasterProfileID));
                        PeerCache.Profiles.Add(change.Profile);
                    }
                    m_profilesChanged.Add(change.Profile.MasterProfileID);
                    return true;
                case CircleMessageKinds.Member:
                    lock (Data.ActiveMembers)
                    {
                        if (!Data.ActiveMembers.Contains(change.MasterProfileID, true))
                        {
                            Data.ActiveMembers.Add(change.MasterProfileID);
                        }
                    }
                    lock (PeerCache.Profiles)
                    {
                        if (PeerCache.GetMasterProfileByID(change.MasterProfileID) == null)
                        {
                            PeerCache.Profiles.Add(new MasterProfileSettings { MasterProfileID = change.MasterProfileID });
                        }
                    }
                    return true;
                case CircleMessageKinds.MemberRemoved:
                    lock (Data.ActiveMembers)
                    {
                        Data.ActiveMembers.RemoveAll(id => id.EqualsInsensitive(change.MasterProfileID));
                    }
                    lock (Data.Topics)
                    {
                        Data.Topics.ForEach(t => t.PublicSettings.Members.RemoveAll(id => id.EqualsInsensitive(change.MasterProfileID)));
                    }
                    return true;
                default:
                    return ApplyMessage(change);
            }
        }

        void RaiseSettingsUpdated()
        {
            SettingsUpdated?.Invoke(this, new SettingsUpdatedEventArgs { AppID = AppID, SettingsFilePath = Path.Combine(FolderPath, CIRCLE_FILE) });
        }

        void RaiseSyncStatusChanged()
        {
            SyncStatusChanged?.Invoke(this, new SyncStatusEventArgs { AppID = AppID });
        }
    }
}

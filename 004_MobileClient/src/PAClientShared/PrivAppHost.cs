using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessagesPCL;
using Newtonsoft.Json;

namespace PAClientShared
{
    /// <summary>
    /// One circle on this device, kept in circles/&lt;AppID&gt;/circle.json under the base folder.
    /// Every host is made as a FendaDorHost, the same class under its other name. Its changes go
    /// out as the circle's topic messages (CircleSync.cs).
    /// </summary>
    public partial class PrivAppHost
    {
        public const string CIRCLE_FILE = "circle.json";

        /// <summary>What circle.json holds.</summary>
        internal class CircleFile
        {
            public AppSettings Settings { get; set; } = new AppSettings();
            public List<TopicMergedSettings> Topics { get; set; } = new List<TopicMergedSettings>();
            public PeerCache PeerCache { get; set; } = new PeerCache();
            public List<string> ActiveMembers { get; set; } = new List<string>();
            /// <summary>This device's way into the circle on the server.</summary>
            public dtoCircleAccess Access { get; set; }
            /// <summary>The circle's key wrapped for this device's public key; null until a member device sends it.</summary>
            public string WrappedCircleKey { get; set; }
            /// <summary>The sequence number of the last topic message applied.</summary>
            public long LastSequence { get; set; }
        }

        internal CircleFile Data { get; set; } = new CircleFile();

        public event EventHandler SyncStatusChanged;
        public event EventHandler SettingsUpdated;

        public string AppID => Data.Settings.ID;

        public string FolderPath => Path.Combine(ClientShared.CirclesFolder, AppID);

        public AppSettings Settings => Data.Settings;

        public PeerCache PeerCache => Data.PeerCache;

        public AppSettings GetSettings()
        {
            return Settings;
        }

        /// <summary>The topic with that id, or null.</summary>
        public TopicMergedSettings GetMergedTopicByID(string topicID)
        {
            lock (Data.Topics)
            {
                return Data.Topics.FirstOrDefault(t => t.PublicSettings.ID.EqualsInsensitive(topicID));
            }
        }

        public List<string> GetActiveCircleMembersMasterProfileIDs()
        {
            lock (Data.ActiveMembers)
            {
                return new List<string>(Data.ActiveMembers);
            }
        }

        /// <summary>The circle's topics, in the order they were made.</summary>
        public List<TopicMergedSettings> GetMergedTopics()
        {
            lock (Data.Topics)
            {
                return new List<TopicMergedSettings>(Data.Topics);
            }
        }

        /// <summary>
        /// Makes the circle on the server: a trial one with code "PRV1" and an empty token, else a
        /// permanent one with the customer's code and token. The circle is kept on the device with
        /// a new key, and raised through OnNewPrivApp. On a refusal nothing is kept and the result
        /// carries the server's message.
        /// </summary>
        public static dtoResult CreateNewCircle(string name, string desc, string deviceProfileID, string code, string token, ref PrivAppHost host)
        {
            var engine = ClientShared.Instance;
            var result = engine.SupportProxy.CreateCircle(name, code, token, deviceProfileID, engine.DevicePublicKey, out var access);
            if (!result.Result)
            {
                return result;
            }
            var made = NewHost(access);
            made.Data.WrappedCircleKey = CircleCrypto.Wrap(CircleCrypto.NewKey(), engine.DevicePublicKey);
            // The circle's first state is its first messages, from which every device that joins builds it.
            var first = new[]
            {
                new CircleMessage { Kind = CircleMessageKinds.Settings, Settings = new AppSettings { DisplayName = name, Description = desc ?? "", DateCreatedUTC = DateTime.UtcNow } },
                new CircleMessage { Kind = CircleMessageKinds.Member, MasterProfileID = access.MasterProfileID },
                new CircleMessage { Kind = CircleMessageKinds.Topic, Topic = NewTopic("General", access.MasterProfileID) },
            };
            foreach (var change in first)
            {
                var sent = made.Publish(change, made.CircleKey);
                if (!sent.Result)
                {
                    return sent;
                }
                made.Apply(change);
            }
            bool trial = code == dtoCircleFlavor.PRV1.ToString();
            Keep(made, trial ? "" : code, trial ? null : token);
            host = made;
            return result;
        }

        /// <summary>
        /// Joins a circle with an invite's codes (the SMS code only when the invite went to a phone
        /// too). The circle is kept and raised like a created one; its key, and with it the
        /// circle's state, come when a member device answers this device's key request.
        /// </summary>
        public static dtoResult JoinCircle(string inviteCode, string authCode, string smsCode, ref PrivAppHost host)
        {
            var engine = ClientShared.Instance;
            var result = engine.SupportProxy.JoinCircle(inviteCode, authCode, smsCode, PrivAppConfig.DeviceProfileID, engine.DevicePublicKey, out var access);
            if (!result.Result)
            {
                return result;
            }
            var joined = NewHost(access);
            joined.Data.Settings.DisplayName = access.CircleName;
            var asked = joined.Publish(new CircleMessage { Kind = CircleMessageKinds.KeyRequest }, null);
            if (!asked.Result)
            {
                return asked;
            }
            Keep(joined, "", null);
            host = joined;
            return result;
        }

        /// <summary>
        /// Sends a person's invite, or with MasterID set to the current user's, an invite for
        /// another device of the user.
        /// </summary>
        public dtoResult SendInvite(dtoInvite invite)
        {
            return Proxy.SendInvite(Data.Access, invite);
        }

        /// <summary>The invites not used yet. Throws CloudRefusedException when the server refuses.</summary>
        public List<dtoInvite> GetPendingInvites()
        {
            return Proxy.GetPendingInvites(Data.Access);
        }

        /// <summary>The circle's devices. Throws CloudRefusedException when the server refuses.</summary>
        public List<dtoDevice> GetDevices()
        {
            return Proxy.GetDevices(Data.Access);
        }

        /// <summary>Revokes one of the current user's devices: it gets no later change.</summary>
        public dtoResult RevokeDevice(string deviceID)
        {
            return Proxy.RevokeDevice(Data.Access, deviceID);
        }

        /// <summary>Revokes the member's devices and takes the member out of the circle on every device.</summary>
        public dtoResult RemoveMember(string masterProfileID)
        {
            var result = Proxy.RemoveMember(Data.Access, masterProfileID);
            if (!result.Result)
            {
                return result;
            }
            var sent = Change(new CircleMessage { Kind = CircleMessageKinds.MemberRemoved, MasterProfileID = masterProfileID });
            return sent.Result ? result : sent;
        }

        public dtoResult AddTopicMembers(TopicPublicSettings topic, string[] masterProfileIDs)
        {
            return Change(new CircleMessage { Kind = CircleMessageKinds.TopicMembers, TopicID = topic.ID, MemberIDs = masterProfileIDs.ToList() });
        }

        /// <summary>The profiles of the circle's members who are not in the topic.</summary>
        public List<MasterProfileSettings> GetPeersNotInChannel(TopicPublicSettings topic)
        {
            List<string> inTopic;
            lock (Data.Topics)
            {
                inTopic = new List<string>(GetMergedTopicByID(topic.ID)?.PublicSettings.Members ?? new List<string>());
            }
            return GetActiveCircleMembersMasterProfileIDs().Where(id => !inTopic.Contains(id, true))
                .Select(PeerCache.GetMasterProfileByID).Where(p => p != null).ToList();
        }

        /// <summary>A new topic, with the current user as its member.</summary>
        public dtoResult CreateTopic(string name)
        {
            return Change(new CircleMessage { Kind = CircleMessageKinds.Topic, Topic = NewTopic(name, PeerCache.CurrentUserMasterProfileID) });
        }

        public dtoResult RenameTopic(string topicID, string name)
        {
            var topic = new TopicMergedSettings { PublicSettings = { ID = topicID }, PrivateSettings = { Name = name } };
            return Change(new CircleMessage { Kind = CircleMessageKinds.Topic, Topic = topic });
        }

        /// <summary>The circle's name and description.</summary>
        public dtoResult UpdateCircleSettings(string displayName, string description)
        {
            var settings = new AppSettings { DisplayName = displayName, Description = description, DateCreatedUTC = Settings.DateCreatedUTC };
            return Change(new CircleMessage { Kind = CircleMessageKinds.Settings, Settings = settings });
        }

        /// <summary>The current user's profile in this circle (name, picture as base64 and the rest), replaced whole.</summary>
        public dtoResult UpdateCurrentUserProfile(MasterProfileSettings profile)
        {
            var copy = JsonConvert.DeserializeObject<MasterProfileSettings>(JsonConvert.SerializeObject(profile));
            copy.MasterProfileID = PeerCache.CurrentUserMasterProfileID;
            return Change(new CircleMessage { Kind = CircleMessageKinds.Profile, Profile = copy });
        }

        static IProxy Proxy => ClientShared.Instance.SupportProxy;

        static TopicMergedSettings NewTopic(string name, string member)
        {
            return new TopicMergedSettings
            {
                PublicSettings = { ID = Guid.NewGuid().ToString(), Members = { member } },
                PrivateSettings = { Name = name },
            };
        }

        static FendaDorHost NewHost(dtoCircleAccess access)
        {
            var host = new FendaDorHost();
            host.Data.Access = access;
            host.Data.Settings.ID = access.CircleID;
            host.Data.PeerCache.CurrentUserMasterProfileID = access.MasterProfileID;
            return host;
        }

        /// <summary>Keeps a new circle in the device's folder and settings, raises it and starts its sync.</summary>
        static void Keep(FendaDorHost host, string customerID, string token)
        {
            host.Save();
            var settings = PrivAppConfig.Settings;
            using (new PaMutex(ClientSettings.MOD_SETTINGS_MUTEX, PaConstants.Threading.MUTEX_SHORT_WAIT, true))
            {
                if (PrivAppConfig.GetCircleConfigFromAppID(host.AppID) == null)
                {
                    settings.ClientCircleInfos.Add(new ClientCircleInfo { AppID = host.AppID, CustomerID = customerID });
                }
                if (token != null && !settings.CodesAndTokens.Any(c => c.String1 == customerID))
                {
                    settings.CodesAndTokens.Add(new StringPair { String1 = customerID, String2 = token });
                }
                settings.Save();
            }
            ClientShared.Instance.AddHost(host);
            host.StartSync();
        }

        internal static FendaDorHost Load(string circleFilePath)
        {
            return new FendaDorHost { Data = JsonConvert.DeserializeObject<CircleFile>(File.ReadAllText(circleFilePath)) };
        }
    }

    public class FendaDorHost : PrivAppHost
    {
    }

    public class AppSettings
    {
        public string ID { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public DateTime? DateCreatedUTC { get; set; }
    }

    /// <summary>A topic: what the server may see (PublicSettings) and what only members read.</summary>
    public class TopicMergedSettings
    {
        public TopicPublicSettings PublicSettings { get; set; } = new TopicPublicSettings();
        public TopicPrivateSettings PrivateSettings { get; set; } = new TopicPrivateSettings();
    }

    public class TopicPublicSettings
    {
        public string ID { get; set; }
        /// <summary>The topic's members' MasterProfileIDs.</summary>
        public List<string> Members { get; set; } = new List<string>();
    }

    public class TopicPrivateSettings
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>The profiles of everyone known in a circle, and which one is this device's user.</summary>
    public class PeerCache
    {
        public List<MasterProfileSettings> Profiles { get; set; } = new List<MasterProfileSettings>();
        public string CurrentUserMasterProfileID { get; set; }

        /// <summary>The profile with that id, or null.</summary>
        public MasterProfileSettings GetMasterProfileByID(string masterProfileID)
        {
            lock (Profiles)
            {
                return Profiles.FirstOrDefault(p => p.MasterProfileID.EqualsInsensitive(masterProfileID));
            }
        }

        public MasterProfileSettings GetMasterProfileCurrentUser()
        {
            return GetMasterProfileByID(CurrentUserMasterProfileID);
        }
    }

    /// <summary>A person in a circle.</summary>
    public class MasterProfileSettings
    {
        public string MasterProfileID { get; set; }
        public string MasterProfileDisplayName { get; set; } = string.Empty;
        public string MasterProfileUserName { get; set; } = string.Empty;
        public string MasterProfileEmail { get; set; } = string.Empty;
        public string MasterProfilePhone { get; set; } = string.Empty;
        public string MasterProfileImageThumbnailBase64 { get; set; } = string.Empty;
    }
}

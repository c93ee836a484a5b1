// Stand-in for the circles' cloud: what the circle server keeps, in memory, and its rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MessagesPCL;

namespace CircleServer
{
    /// <summary>A mail or SMS the server would have sent: printed on the console and kept here.</summary>
    public class SentMessage
    {
        public string Kind { get; set; }
        public string To { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A call the server refuses, with the status and the message the client shows.</summary>
    public class RefusedException : Exception
    {
        public RefusedException(int status, string message) : base(message)
        {
            Status = status;
        }

        public int Status { get; }
    }

    public class CircleStore
    {
        internal class Circle
        {
            public string ID;
            public string Name;
            public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public readonly List<dtoTopicMessage> Messages = new List<dtoTopicMessage>();
            public TaskCompletionSource Published = NewSignal();
        }

        internal class Device
        {
            public Circle Circle;
            public dtoDevice Info;
        }

        class Invite
        {
            public Circle Circle;
            public dtoInvite Details;
            public string InviteCode;
            public string AuthCode;
            public string SmsCode;
            public bool Used;
        }

        readonly object m_lock = new object();
        readonly Dictionary<string, Circle> m_circles = new Dictionary<string, Circle>();
        readonly Dictionary<string, Device> m_byAccessKey = new Dictionary<string, Device>();
        readonly List<Invite> m_invites = new List<Invite>();
        readonly List<SentMessage> m_sent = new List<SentMessage>();
        readonly List<string> m_requests = new List<string>();
        readonly Dictionary<string, string> m_pushRegistrations = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> m_pushTags = new Dictionary<string, string[]>();

        /// <summary>The mail and SMS sent so far, oldest first.</summary>
        public List<SentMessage> GetSent()
        {
            lock (m_lock)
            {
                return new List<SentMessage>(m_sent);
            }
        }

        /// <summary>The customer account requests and feedback tickets recorded so far, oldest first.</summary>
        public List<string> GetRecorded()
        {
            lock (m_lock)
            {
                return new List<string>(m_requests);
            }
        }

        /// <summary>
        /// The device behind the access key, if it is a device of the circle and not revoked.
        /// </summary>
        internal Device Authorize(string circleID, string accessKey)
        {
            lock (m_lock)
            {
                if (accessKey == null || !m_byAccessKey.TryGetValue(accessKey, out var device) || device.Circle.ID != circleID)
                {
                    throw new RefusedException(403, "This device is not in the circle");
                }
                if (device.Info.Revoked)
                {
                    throw new RefusedException(403, "This device has been removed from the circle");
                }
                return device;
            }
        }

        /// <summary>Only trial circles: the server knows no customers, so no code or token passes.</summary>
        internal dtoCircleAccess CreateCircle(string name, string customerCode, string token, string deviceID, string publicKey)
        {
            if (customerCode != dtoCircleFlavor.PRV1.ToString() || !string.IsNullOrEmpty(token))
            {
                throw new RefusedException(400, "The customer code or token is not valid");
            }
            lock (m_lock)
            {
                var circle = new Circle { ID = Guid.NewGuid().ToString(), Name = name };
                m_circles.Add(circle.ID, circle);
                Console.WriteLine("circle created: {0} \"{1}\"", circle.ID, name);
                return AddDevice(circle, deviceID, Guid.NewGuid().ToString(), publicKey);
            }
        }

        /// <summary>
        /// Mails an invite code and an auth code to the invitee, and texts an SMS code when a number
        /// is given. A device invite (MasterID set) is for the inviting member's own devices.
        /// </summary>
        internal string SendInvite(Device from, dtoInvite details)
        {
            if (!string.IsNullOrEmpty(details.MasterID) && details.MasterID != from.Info.MasterProfileID)
            {
                throw new RefusedException(403, "A device invite is for the member's own devices");
            }
            if (string.IsNullOrWhiteSpace(details.EmailAddress))
            {
                throw new RefusedException(400, "An invite needs an e-mail address");
            }
            lock (m_lock)
            {
                var invite = new Invite
                {
                    Circle = from.Circle,
                    Details = details,
                    InviteCode = NewCode("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8),
                    AuthCode = NewCode("0123456789", 6),
                    SmsCode = string.IsNullOrWhiteSpace(details.SMSNumber) ? null : NewCode("0123456789", 6),
                };
                m_invites.Add(invite);
                string circleName = string.IsNullOrEmpty(details.CircleName) ? from.Circle.Name : details.CircleName;
                Send("mail", details.EmailAddress, string.Format(
                    "Subject: {0} \"{1}\"\n{2}, open the circles app, choose Join and enter\nInvite code: {3}\nAuth code: {4}{5}",
                    string.IsNullOrEmpty(details.MasterID) ? "You are invited to the circle" : "Add your new device to the circle",
                    circleName, details.InviteeName, invite.InviteCode, invite.AuthCode,
                    invite.SmsCode == null ? "" : "\nand the SMS code we text to " + details.SMSNumber));
                if (invite.SmsCode != null)
                {
                    Send("sms", details.SMSNumber, string.Format("Your SMS code for the circle \"{0}\": {1}", circleName, invite.SmsCode));
                }
                return "The invite was sent to " + details.EmailAddress;
            }
        }

        internal List<dtoInvite> GetPendingInvites(Device from)
        {
            lock (m_lock)
            {
                return m_invites.Where(i => i.Circle == from.Circle && !i.Used).Select(i => i.Details).ToList();
            }
        }

        /// <summary>A wrong code leaves the invite as it was; a join uses it up.</summary>
        internal dtoCircleAccess Join(string inviteCode, string authCode, string smsCode, string deviceID, string publicKey)
        {
            lock (m_lock)
            {
                var invite = m_invites.FirstOrDefault(i => !i.Used && i.InviteCode == inviteCode?.Trim().ToUpperInvariant());
                if (invite == null || invite.AuthCode != authCode?.Trim() || (invite.SmsCode != null && invite.SmsCode != smsCode?.Trim()))
                {
                    throw new RefusedException(400, "The invite code, auth code or SMS code is wrong");
                }
                if (invite.Circle.Devices.TryGetValue(deviceID ?? "", out var known) && !known.Info.Revoked)
                {
                    throw new RefusedException(400, "This device is already in the circle");
                }
                invite.Used = true;
                string master = string.IsNullOrEmpty(invite.Details.MasterID) ? Guid.NewGuid().ToString() : invite.Details.MasterID;
                return AddDevice(invite.Circle, deviceID, master, publicKey);
            }
        }

        internal List<dtoDevice> GetDevices(Device from)
        {
            lock (m_lock)
            {
                return from.Circle.Devices.Values.Select(d => d.Info).ToList();
            }
        }

        internal string RevokeDevice(Device from, string deviceID)
        {
            lock (m_lock)
            {
                if (!from.Circle.Devices.TryGetValue(deviceID, out var device))
                {
                    throw new RefusedException(404, "The circle has no such device");
                }
                if (device.Info.MasterProfileID != from.Info.MasterProfileID)
                {
                    throw new RefusedException(403, "Only the member's own devices can revoke a device");
                }
                device.Info.Revoked = true;
                return "The device is revoked";
            }
        }

        /// <summary>Revokes all the member's devices and drops the member's device invites.</summary>
        internal string RemoveMember(Device from, string masterProfileID)
        {
            lock (m_lock)
            {
                var devices = from.Circle.Devices.Values.Where(d => d.Info.MasterProfileID == masterProfileID).ToList();
                if (devices.Count == 0)
                {
                    throw new RefusedException(404, "The circle has no such member");
                }
                devices.ForEach(d => d.Info.Revoked = true);
                m_invites.Where(i => i.Details.MasterID == masterProfileID).ToList().ForEach(i => i.Used = true);
                return "The member is removed";
            }
        }

        internal void PutFile(Device from, string name, byte[] data)
        {
            lock (m_lock)
            {
                from.Circle.Files[name] = data;
            }
        }

        internal byte[] GetFile(Device from, string name)
        {
            lock (m_lock)
            {
                return from.Circle.Files.TryGetValue(name, out var data) ? data : null;
            }
        }

        internal long Publish(Device from, byte[] body)
        {
            TaskCompletionSource published;
            long sequence;
            lock (m_lock)
            {
                var circle = from.Circle;
                sequence = circle.Messages.Count + 1;
                circle.Messages.Add(new dtoTopicMessage { Sequence = sequence, FromDeviceID = from.Info.DeviceID, SentUTC = DateTime.UtcNow, Body = body });
                published = circle.Published;
                circle.Published = NewSignal();
            }
            published.SetResult();
            return sequence;
        }

        /// <summary>
        /// The messages after the sequence number; when there are none, waits for one up to the
        /// given time. A device revoked meanwhile gets nothing.
        /// </summary>
        internal async Task<List<dtoTopicMessage>> Receive(Device from, long after, TimeSpan wait, CancellationToken aborted)
        {
            Task published;
            lock (m_lock)
            {
                var messages = from.Circle.Messages.Skip((int)Math.Max(0, after)).ToList();
                if (messages.Count > 0 || wait <= TimeSpan.Zero)
                {
                    return messages;
                }
                published = from.Circle.Published.Task;
            }
            await Task.WhenAny(published, Task.Delay(wait, aborted)).ConfigureAwait(false);
            lock (m_lock)
            {
                if (from.Info.Revoked)
                {
                    throw new RefusedException(403, "This device has been removed from the circle");
                }
                return from.Circle.Messages.Skip((int)Math.Max(0, after)).ToList();
            }
        }

        internal string RequestCustomerAccount(string name, string email, string org, string info)
        {
            Record(string.Format("customer account request: {0} <{1}>, {2}: {3}", name, email, org, info));
            return "Thank you. Your request has been received; we will contact you at " + email;
        }

        internal string SendFeedback(string deviceID, string appID, int ticketType, string text)
        {
            int ticket = Record(string.Format("feedback (type {0}) from device {1}, circle {2}: {3}", ticketType, deviceID, appID, text));
            return "Thank you for your feedback (ticket " + ticket + ")";
        }

        /// <summary>Keeps the token's tags; a token registered again keeps its registration id.</summary>
        internal string RegisterPush(string token, string[] tags)
        {
            lock (m_lock)
            {
                if (!m_pushRegistrations.TryGetValue(token, out var id))
                {
                    id = Guid.NewGuid().ToString();
                    m_pushRegistrations[token] = id;
                }
                m_pushTags[token] = tags ?? new string[0];
                Console.WriteLine("push registration {0}: tags {1}", id, string.Join(",", m_pushTags[token]));
                return id;
            }
        }

        /// <summary>The push tokens registered under the tag (a device profile id).</summary>
        public List<string> GetPushTokens(string tag)
        {
            lock (m_lock)
            {
                return m_pushTags.Where(r => r.Value.Contains(tag)).Select(r => r.Key).ToList();
            }
        }

        dtoCircleAccess AddDevice(Circle circle, string deviceID, string masterProfileID, string publicKey)
        {
            if (string.IsNullOrWhiteSpace(deviceID))
            {
                throw new RefusedException(400, "A device id is needed");
            }
            var device = new Device
            {
                Circle = circle,
                Info = new dtoDevice { DeviceID = deviceID, MasterProfileID = masterProfileID, PublicKey = publicKey },
            };
            string key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            circle.Devices[deviceID] = device;
            m_byAccessKey.Add(key, device);
            return new dtoCircleAccess { CircleID = circle.ID, CircleName = circle.Name, MasterProfileID = masterProfileID, DeviceID = deviceID, AccessKey = key };
        }

        int Record(string line)
        {
            lock (m_lock)
            {
                m_requests.Add(line);
                Console.WriteLine(line);
                return m_requests.Count;
            }
        }

        void Send(string kind, string to, string text)
        {
            m_sent.Add(new SentMessage { Kind = kind, To = to, Text = text });
            Console.WriteLine("--- {0} to {1} ---\n{2}\n---", kind, to, text);
        }

        static string NewCode(string alphabet, int length)
        {
            return RandomNumberGenerator.GetString(alphabet, length);
        }

        static TaskCompletionSource NewSignal()
        {
            return new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}

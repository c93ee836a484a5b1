global using TopicMember = MobileClient.ViewModels.CircleMember;
using System.Collections.Generic;
using PAClientShared;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// Members as list rows. A topic's member is a CircleMember, also named TopicMember (above).
    /// </summary>
    static class CircleMembers
    {
        /// <summary>
        /// The profiles the circle knows among those ids, by name.
        /// </summary>
        public static List<CircleMember> Of(PrivAppHost host, IEnumerable<string> masterProfileIDs)
        {
            var members = new List<CircleMember>();
            foreach (string id in masterProfileIDs)
            {
                var mps = host.PeerCache.GetMasterProfileByID(id);
                if (mps == null)
                    continue;

                members.Add(new CircleMember
                {
                    Name = mps.MasterProfileDisplayName,
                    Username = mps.MasterProfileUserName,
                    Email = mps.MasterProfileEmail,
                    Phone = mps.MasterProfilePhone,
                    MasterProfileID = mps.MasterProfileID,
                    ThumbnailSource = mps.SetImageFromMpfOrDefaultUserImage(),
                });
            }

            members.Sort((cm1, cm2) => string.Compare(cm1.Name, cm2.Name));
            return members;
        }
    }
}

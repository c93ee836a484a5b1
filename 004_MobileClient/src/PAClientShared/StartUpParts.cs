using System.Collections.Generic;
using MessagesPCL;

namespace PAClientShared
{
    // The types handed to ClientShared.StartUp. The engine makes one of each and calls it
    // through these. The cloud ones are AzureCommsCommon's, talking to the server at
    // AzureCommsCommon.CloudServer.Address. A file or topic call the server refuses (the device
    // is not, or no longer, in the circle) throws CloudRefusedException with the server's message.

    /// <summary>A circle's file storage in the cloud; only the circle's devices may use it.</summary>
    public interface IFileTransfer
    {
        void PutFile(dtoCircleAccess access, string fileName, byte[] data);

        /// <summary>The file's bytes as they were put, or null when the circle has no such file.</summary>
        byte[] GetFile(dtoCircleAccess access, string fileName);
    }

    /// <summary>A circle's topic messages between its devices.</summary>
    public interface ITopicSubscription
    {
        /// <summary>Sends the message to the circle's devices and returns its sequence number.</summary>
        long Publish(dtoCircleAccess access, byte[] body);

        /// <summary>
        /// The messages after sequence number afterSequence, oldest first (the device's own
        /// included); when there are none yet, waits up to waitSeconds for one.
        /// </summary>
        List<dtoTopicMessage> Receive(dtoCircleAccess access, long afterSequence, int waitSeconds);
    }

    /// <summary>
    /// The support web service: circles, invites, joining, devices, customers, feedback. A
    /// refusal comes back as a dtoResult with Result false and the server's message; the two list
    /// calls throw CloudRefusedException.
    /// </summary>
    public interface IProxy
    {
        /// <summary>A trial circle takes code "PRV1" and an empty token; access is set on success.</summary>
        dtoResult CreateCircle(string name, string customerCode, string token, string deviceID, string devicePublicKey, out dtoCircleAccess access);

        /// <summary>Mails the invite and auth codes to the invitee, and an SMS code when a number is given.</summary>
        dtoResult SendInvite(dtoCircleAccess access, dtoInvite invite);

        List<dtoInvite> GetPendingInvites(dtoCircleAccess access);

        /// <summary>smsCode is needed only when the invite went to a phone number too.</summary>
        dtoResult JoinCircle(string inviteCode, string authCode, string smsCode, string deviceID, string devicePublicKey, out dtoCircleAccess access);

        List<dtoDevice> GetDevices(dtoCircleAccess access);

        /// <summary>One of the caller's member's own devices.</summary>
        dtoResult RevokeDevice(dtoCircleAccess access, string deviceID);

        /// <summary>Revokes all of the member's devices.</summary>
        dtoResult RemoveMember(dtoCircleAccess access, string masterProfileID);

        dtoResult RequestCustomerIdAndAuthToken(string name, string email, string org, string info);

        dtoResult SendFeedback(string deviceID, string appID, int ticketType, string text);
    }

    /// <summary>Keeps secrets on the device so that only this app on this device can read them.</summary>
    public interface IProtectData
    {
        byte[] Protect(byte[] data);
        byte[] Unprotect(byte[] data);
    }

    /// <summary>What differs between devices of one platform.</summary>
    public interface IDeviceSpecific
    {
    }
}

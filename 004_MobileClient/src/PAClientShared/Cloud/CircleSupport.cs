/*
 * Wraps each call of the circle support web service in one method that sends one HTTP request
 * through CloudServer. Calls made before the device holds circle access pass null access and fixed
 * paths: creating or joining a circle, requesting a customer account, feedback and push
 * registration. The rest build their path from CloudServer.CirclePath(access). Call<T> reads a
 * typed answer, while CallText returns the server's text as the method's result.
 */
using System.Collections.Generic;
using System.Net.Http;
using AzureCommsCommon;
using MessagesPCL;

namespace AzureCommsDroid.net.azurewebsites.sollaza
{
    /// <summary>
    /// The support web service's proxy, one method per call, answered by the server at
    /// CloudServer.Address. A refusal throws CloudRefusedException with the server's message.
    /// </summary>
    public class CircleSupport
    {
        public dtoCircleAccess CreateCircle(string name, string customerCode, string token, string deviceID, string publicKey)
        {
            // The anonymous object is passed as the request body, so its property names are the
            // names the server receives.
            return CloudServer.Call<dtoCircleAccess>(HttpMethod.Post, "/circles", null,
                new { Name = name, CustomerCode = customerCode, Token = token, DeviceID = deviceID, PublicKey = publicKey });
        }

        public string SendInvite(dtoCircleAccess access, dtoInvite invite)
        {
            return CloudServer.CallText(HttpMethod.Post, CloudServer.CirclePath(access) + "/invites", access, invite);
        }

        public List<dtoInvite> GetPendingInvites(dtoCircleAccess access)
        {
            return CloudServer.Call<List<dtoInvite>>(HttpMethod.Get, CloudServer.CirclePath(access) + "/invites", access);
        }

        public dtoCircleAccess JoinCircle(string inviteCode, string authCode, string smsCode, string deviceID, string publicKey)
        {
            // Joining passes no access; the access the server returns for the new member is the
            // result.
            return CloudServer.Call<dtoCircleAccess>(HttpMethod.Post, "/join", null,
                new { InviteCode = inviteCode, AuthCode = authCode, SmsCode = smsCode, DeviceID = deviceID, PublicKey = publicKey });
        }

        public List<dtoDevice> GetDevices(dtoCircleAccess access)
        {
            return CloudServer.Call<List<dtoDevice>>(HttpMethod.Get, CloudServer.CirclePath(access) + "/devices", access);
        }

        public string RevokeDevice(dtoCircleAccess access, string deviceID)
        {
            // The device id is escaped so every character in it stays inside its own path segment
            // before /revoke.
            return CloudServer.CallText(HttpMethod.Post, CloudServer.CirclePath(access) + "/devices/" + System.Uri.EscapeDataString(deviceID) + "/revoke", access);
        }

        public string RemoveMember(dtoCircleAccess access, string masterProfileID)
        {
            return CloudServer.CallText(HttpMethod.Post, CloudServer.CirclePath(access) + "/members/" + System.Uri.EscapeDataString(masterProfileID) + "/remove", access);
        }

        public string RequestCustomerAccount(string name, string email, string org, string info)
        {
            return CloudServer.CallText(HttpMethod.Post, "/customers", null, new { Name = name, Email = email, Org = org, Info = info });
        }

        public string SendFeedback(string deviceID, string appID, int ticketType, string text)
        {
            return CloudServer.CallText(HttpMethod.Post, "/feedback", null, new { DeviceID = deviceID, AppID = appID, TicketType = ticketType, Text = text });
        }

        /// <summary>Registers the push token with its tags; returns the registration id.</summary>
        public string RegisterPush(string token, string[] tags)
        {
            // Like the other calls made without a circle, this passes null access and sends the
            // token and tags as the body.
            return CloudServer.CallText(HttpMethod.Post, "/push", null, new { Token = token, Tags = tags });
        }
    }
}

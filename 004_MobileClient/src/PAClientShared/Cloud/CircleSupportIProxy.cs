/*
 * Adapts CircleSupport to the engine's IProxy. Each call that changes something runs through Call,
 * which turns the text the service returns into a successful dtoResult carrying that text. The
 * list calls return the service's answer directly. Create and join also hand back the new circle
 * access through an out parameter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using AzureCommsDroid.net.azurewebsites.sollaza;
using MessagesPCL;
using PAClientShared;

namespace AzureCommsCommon
{
    /// <summary>
    /// The engine's IProxy over the support web service's proxy. A refusal, or a server that
    /// cannot be reached, becomes a failed dtoResult with its message; the list calls throw.
    /// </summary>
    public class CircleSupportIProxy : IProxy
    {
        /// <summary>
        /// One logger for the class, used only when the service cannot be reached.
        /// </summary>
        static readonly IPALog log = Logging.GetClassLogger("CircleSupportIProxy");

        readonly CircleSupport m_support;

        public CircleSupportIProxy(CircleSupport support)
        {
            m_support = support;
        }

        public dtoResult CreateCircle(string name, string customerCode, string token, string deviceID, string devicePublicKey, out dtoCircleAccess access)
        {
            // A lambda cannot assign an out parameter, so the access is caught in this local and
            // copied to access after Call returns.
            dtoCircleAccess made = null;
            var result = Call(() =>
            {
                made = m_support.CreateCircle(name, customerCode, token, deviceID, devicePublicKey);
                return "The circle " + made.CircleName + " is created";
            });
            // A refused or unreachable call leaves made null, so access comes back null with the
            // failed result.
            access = made;
            return result;
        }

        public dtoResult SendInvite(dtoCircleAccess access, dtoInvite invite)
        {
            return Call(() => m_support.SendInvite(access, invite));
        }

        public List<dtoInvite> GetPendingInvites(dtoCircleAccess access)
        {
            return m_support.GetPendingInvites(access);
        }

        public dtoResult JoinCircle(string inviteCode, string authCode, string smsCode, string deviceID, string devicePublicKey, out dtoCircleAccess access)
        {
            dtoCircleAccess joined = null;
            var result = Call(() =>
            {
                joined = m_support.JoinCircle(inviteCode, authCode, smsCode, deviceID, devicePublicKey);
                return "You joined the circle " + joined.CircleName;
            });
            access = joined;
            return result;
        }

        public List<dtoDevice> GetDevices(dtoCircleAccess access)
        {
            return m_support.GetDevices(access);
        }

        public dtoResult RevokeDevice(dtoCircleAccess access, string deviceID)
        {
            return Call(() => m_support.RevokeDevice(access, deviceID));
        }

        public dtoResult RemoveMember(dtoCircleAccess access, string masterProfileID)
        {
            return Call(() => m_support.RemoveMember(access, masterProfileID));
        }

        public dtoResult RequestCustomerIdAndAuthToken(string name, string email, string org, string info)
        {
            return Call(() => m_support.RequestCustomerAccount(name, email, org, info));
        }

        public dtoResult SendFeedback(string deviceID, string appID, int ticketType, string text)
        {
            return Call(() => m_support.SendFeedback(deviceID, appID, ticketType, text));
        }

        /// <summary>
        /// Only CloudRefusedException and HttpRequestException are caught; any other exception
        /// leaves Call and reaches the engine.
        /// </summary>
        static dtoResult Call(Func<string> call)
        {
            var result = new dtoResult();
            try
            {
                result.MessageText = call();
                // Result turns true only once call has returned, so neither catch marks the result
                // successful.
                result.Result = true;
            }
            catch (CloudRefusedException ex)
            {
                // A refusal keeps the server's own message for the user and is not logged.
                result.MessageText = ex.Message;
            }
            catch (HttpRequestException ex)
            {
                // The log helper gets the result to fill, along with the exception and this
                // fallback text.
                Logging.LogExceptionSetErrorMessage(log, result, ex, "The circle service cannot be reached");
            }
            return result;
        }
    }
}

using System;
using System.Threading.Tasks;
using Chat.Common;
using MobileClient.Platforms;
using Xamarin.Essentials;

namespace MobileClient
{
    /// <summary>
    /// What the phone's push side reads: the account and room on screen, the unread badge and the
    /// push service this device is registered with.
    /// </summary>
    public static class Notifications
    {
        static string _serviceName;
        static string _serviceId;

        public static string SelectedAccountName { get; set; }

        public static string SelectedRoom { get; set; }

        /// <summary>
        /// Kept under the shared unread count key, where the phone reads its badge number.
        /// </summary>
        public static int UnreadMessageCount
        {
            set => Preferences.Set(Constants.SharedUnreadCountKey, value.ToString());
        }

        /// <summary>
        /// Null until the phone has handed over a push token.
        /// </summary>
        public static Task<string> GetServiceNameAsync() => Task.FromResult(_serviceName);

        public static Task<string> GetServiceIdAsync() => Task.FromResult(_serviceId);

        /// <summary>
        /// Keeps the push service and its token for later registrations and tells the server this
        /// device's new token.
        /// </summary>
        public static async Task SetRegistrationAsync(string serviceName, string deviceId, string serviceId)
        {
            _serviceName = serviceName;
            _serviceId = serviceId;

            var uri = $"{Constants.BaseUri}/{ControllerNames.Registration}/{MethodNames.Update}?{ArgumentNames.DeviceId}={deviceId}&{ArgumentNames.ServiceName}={serviceName}&{ArgumentNames.ServiceId}={Uri.EscapeDataString(serviceId)}";
            using (var client = BackgroundHttpClientHelper.Create())
            {
                await client.GetAsync(uri).ConfigureAwait(false);
            }
        }
    }
}

// Stand-in for the Azure notification hub client (WindowsAzure.Messaging, not served): the hub cannot be
// had, so a device's push token is registered under its tags with the circle server stand-in
// (CircleSupport.RegisterPush at AzureCommsCommon.CloudServer.Address); the hub name and connection
// string are not used.
using Android.Content;
using AzureCommsDroid.net.azurewebsites.sollaza;

namespace WindowsAzure.Messaging
{
    public class NotificationHub : Java.Lang.Object
    {
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
        }

        public Registration Register(string pnsHandle, params string[] tags) => new Registration(new CircleSupport().RegisterPush(pnsHandle, tags));
    }

    public class Registration : Java.Lang.Object
    {
        internal Registration(string registrationId)
        {
            RegistrationId = registrationId;
        }

        public string RegistrationId { get; }
    }
}

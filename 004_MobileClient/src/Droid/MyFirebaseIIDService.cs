/*
 * Responds to Firebase token refreshes for this device. The service logs the new token, then a
 * background task polls every 100 ms until FendaDorConfig.DeviceProfileID is set. It then
 * registers the token with an Azure notification hub, tagged with that profile ID. Output goes to
 * the shared logger once Logging.AppLogger is set and to the console before that.
 */
using AzureCommsDroid;
using Firebase.Iid;
using System;
using WindowsAzure.Messaging;
using Android.App;
using PAClientShared;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace MobileClient.Droid
{
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    [Service]
    public class MyFirebaseIIDService : FirebaseInstanceIdService

    {
        static PAClientShared.IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }
                return m_log;
            }
        }

        private const string TAG = "MyFirebaseIIDService";
        NotificationHub hub;

        public override void OnTokenRefresh()
        {
            // Console is used instead while the shared app logger is not yet set.
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            // Uses Console while the shared logger (the app logger) is not set.
            if (Logging.AppLogger == null)
            {
                Console.WriteLine("FCM token: " + refreshedToken);
            }
            else
            {
                log.Info("FCM token: " + refreshedToken);
            }

            Task.Factory.StartNew(() =>
           {
               // The profile ID is the registration tag, so registration waits until startup has
               // set it; the polling has no timeout.
               while (string.IsNullOrEmpty(FendaDorConfig.DeviceProfileID))
               {
                   Thread.Sleep(100);
               }

               SendRegistrationToServer(refreshedToken);
           });
        }

        void SendRegistrationToServer(string token)
        {
            try
            {
                // A new hub client is created for each registration and kept in the hub field.
                hub = new NotificationHub("esq", "Endpoint=sb://fendador.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>", this);

                // Register device for push notifications
                List<string> tags = new List<string>();
                // The only tag is the device profile ID, so pushes sent to that tag reach this
                // device.
                tags.Add(FendaDorConfig.DeviceProfileID);
                Registration reg = hub.Register(token, tags.ToArray());

                // A null registration is logged as a failure, and exceptions are logged by message
                // only; neither case is retried.
                if (reg != null)
                {
                    var id = reg.RegistrationId;
                    if (Logging.AppLogger == null)
                    {
                        Console.WriteLine("Successful ID " + id);
                    }
                    else
                    {
                        log.Info("Successful ID " + id);
                    }
                }
                else
                {
                    if (Logging.AppLogger == null)
                    {
                        Console.WriteLine("hub.Register failed!");
                    }
                    else
                    {
                        log.Info("hub.Register failed!");
                    }
                }
            }
            catch (System.Exception e)
            {
                if (Logging.AppLogger == null)
                {
                    Console.WriteLine(e.Message);
                }
                else
                {
                    log.Info(e.Message);
                }
            }
        }
    }
}

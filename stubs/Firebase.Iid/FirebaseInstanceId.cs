// Stand-in for Xamarin.Firebase.Iid (not served): the device's instance id token, made once per device and
// kept in the phone's data folder. When it is made, the app's service whose intent filter takes the token
// refresh event is started, as the SDK does; it hears of the new token on a worker thread.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        const string TokenRefreshEvent = "com.google.firebase.INSTANCE_ID_EVENT";
        static readonly object Gate = new object();
        static FirebaseInstanceId instance;

        FirebaseInstanceId(string token)
        {
            Token = token;
        }

        /// <summary>
        /// The SDK starts with the app: the phone stand-in reads this once the app has started.
        /// </summary>
        public static FirebaseInstanceId Instance
        {
            get
            {
                lock (Gate)
                {
                    if (instance != null)
                        return instance;
                    var file = Path.Combine(ActivityThread.DataFolder, "firebase-iid.txt");
                    var made = !File.Exists(file);
                    if (made)
                        File.WriteAllText(file, Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=') + ":" + Guid.NewGuid().ToString("N"));
                    instance = new FirebaseInstanceId(File.ReadAllText(file));
                    if (made)
                        ActivityThread.Application.StartService(new Intent(TokenRefreshEvent));
                    return instance;
                }
            }
        }

        public string Token { get; }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Task.Run(OnTokenRefresh);
            return StartCommandResult.NotSticky;
        }
    }
}

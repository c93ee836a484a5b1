// Part of the phone stand-in: the circles app's start. Its Android head (MainActivity, MainLauncher of
// MobileClient.Droid) runs on the Android stand-in on the phone's main thread; the Forms app the activity
// loads is shown by the Forms phone, whose sleep, resume, quit and link go to the activity.
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using AzureCommsCommon;
using PAClientShared;

namespace Phone
{
    public static class CirclesPhone
    {
        /// <summary>
        /// Starts the circles app with its data (the engine's base folder) in dataFolder and its cloud
        /// at server; with push, as a tapped push notification starts it.
        /// </summary>
        public static Phone Start(string dataFolder, string server, bool push = false)
        {
            var phone = new Phone(dataFolder);
            PrivAppConfig.BaseFolder = phone.DataFolder;
            CloudServer.Address = server;
            ActivityThread.Post = phone.MainLoop.Enqueue;
            ActivityThread.Log = phone.Log;
            ActivityThread.AskUser = phone.ChooseAsync;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.Show = phone.Show;
            phone.Head = (verb, address) =>
            {
                switch (verb)
                {
                    case "sleep":
                        ActivityThread.Sleep();
                        break;
                    case "resume":
                        ActivityThread.Resume();
                        break;
                    case "quit":
                        ActivityThread.Quit();
                        break;
                    case "link":
                        ActivityThread.NewIntent(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(address)));
                        break;
                }
            };

            var app = Assembly.Load("MobileClient.Droid");
            phone.MainLoop.Invoke(() => ActivityThread.Start(app, phone.DataFolder, intent =>
            {
                if (push)
                {
                    intent.PutExtra("IsPushNotification", "true");
                }
            }));

            // The push SDK starts with the app: it makes the device's token the first time.
            phone.MainLoop.Invoke(() => Firebase.Iid.FirebaseInstanceId.Instance);
            phone.MainLoop.Settle(TimeSpan.FromSeconds(5));
            return phone;
        }
    }
}

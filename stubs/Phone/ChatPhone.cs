// Part of the phone stand-in: the phone services the chat app looks up, its start, its network switch, and
// the phone's push side (token, pushes from the chat server stand-in, which stands in for the push service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Chat.Common;
using Chat.Messaging;
using MobileClient;
using MobileClient.Data;
using MobileClient.Platforms;
using MobileClient.Platforms.Media;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Phone
{
    public static class ChatPhone
    {
        public static Phone Start(string dataFolder, string server)
        {
            var phone = new Phone(dataFolder);
            Constants.BaseUri = server;
            // Xamarin.Essentials only lets apps read FileSystem.AppDataDirectory; here it is set,
            // so the app keeps its files in the phone's data folder.
            FileSystem.AppDataDirectory = phone.DataFolder;
            // Xamarin.Essentials' Share has no Requested event and opens the system share sheet;
            // here a share request only writes the file's path to the phone's log.
            Share.Requested += request => phone.Log("shared file " + request.File.FullPath);
            // Connectivity.NetworkAccess is read-only in Xamarin.Essentials and follows the
            // device's network; here the phone's switch sets it, to Internet when online and to
            // None when not.
            phone.NetworkChanged += online => Connectivity.NetworkAccess = online ? NetworkAccess.Internet : NetworkAccess.None;
            phone.MainLoop.Invoke(() =>
            {
                DependencyService.RegisterSingleton<IBackgroundTaskRunner>(new BackgroundTaskRunner());
                DependencyService.RegisterSingleton<IBiometricsService>(new NoBiometrics());
                DependencyService.RegisterSingleton<IClipboardService>(new Clipboard(phone));
                DependencyService.RegisterSingleton<IShare>(new ShareSheet(phone));
                DependencyService.RegisterSingleton<IMediaService>(new Gallery(phone));
                DependencyService.RegisterSingleton<IKeyboardHelper>(new Keyboard());
                DependencyService.RegisterSingleton<IImageService>(new ImageService());
            });
            phone.Start(() => new MobileClient.App());

            // The phone's head hands the started app this device's push token, one per data folder.
            var tokenFile = Path.Combine(phone.DataFolder, "push-token.txt");
            if (!File.Exists(tokenFile))
            {
                File.WriteAllText(tokenFile, Guid.NewGuid().ToString("N"));
            }

            var token = File.ReadAllText(tokenFile);
            phone.MainLoop.Invoke(() => PlatformDispatcher.TriggerNotificationTokenUpdated(Constants.AndroidNotificationServiceName, token));
            _ = ReceivePushesAsync(phone, server, token);
            return phone;
        }

        /// <summary>
        /// The phone waits at the push route for what was pushed to its token. A
        /// message pushed while the app sleeps is written to the app's inbox and shown as a
        /// notification; the app in front gets its messages by its hub.
        /// </summary>
        private static async Task ReceivePushesAsync(Phone phone, string server, string token)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };
            while (!phone.HasQuit)
            {
                try
                {
                    // What arrives while the phone is offline is handed over once it is online again.
                    var json = await client.GetStringAsync($"{server}/push/poll?token={token}");
                    while (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        await Task.Delay(500);
                    }

                    foreach (var payload in JsonConvert.DeserializeObject<List<AndroidNotificationPayload>>(json))
                    {
                        if (phone.IsAsleep && payload.Data.Type == "message")
                        {
                            var publicKey = await client.GetStringAsync($"{server}/chat/pk?n={payload.Data.From}");
                            Notify(phone, payload, Utilities.DecodeBase64Url(publicKey));
                        }
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    await Task.Delay(1000);
                }
            }
        }

        private static void Notify(Phone phone, AndroidNotificationPayload payload, byte[] publicKey)
        {
            var data = payload.Data;
            var message = new ChatMessage
            {
                Id = data.Id,
                ReferenceId = data.ReferenceId,
                SentOn = data.SentOn,
                From = data.From,
                To = data.Recipients.Split(',').ToList(),
                RoomId = data.RoomId,
                EncryptedMessage = data.EncryptedMessage,
                Reaction = data.Reaction,
                EncryptedPhotos = AndroidNotificationPayloadData.DeserializePhotos(data.EncryptedPhotosValue),
                Keys = AndroidNotificationPayloadData.DeserializeKeys(data.KeysValue),
            };
            var notification = new Notification(data.To, message, publicKey);
            Directory.CreateDirectory(LocalCache.Directory);
            File.WriteAllText(Path.Combine(LocalCache.Directory, data.Id + ".json"), MessageSerializer.Serialize(notification));

            // The badge is the shared unread count, counted up for each notification until the app sets it again.
            var badge = int.Parse(Preferences.Get(Constants.SharedUnreadCountKey, "0")) + 1;
            Preferences.Set(Constants.SharedUnreadCountKey, badge.ToString());
            phone.Notify($"{payload.Notification.Title}: {payload.Notification.Body} (badge {badge})", () => PlatformDispatcher.TriggerNotificationTapped(notification));
        }

        private class BackgroundTaskRunner : IBackgroundTaskRunner
        {
            public Task RunAsync(string taskName, Func<CancellationToken, Task> task) => task(CancellationToken.None);
        }

        private class NoBiometrics : IBiometricsService
        {
            public AuthenticationType GetAuthenticationType() => AuthenticationType.None;

            public Task<bool> AuthenticateAsync() => Task.FromResult(true);

            public bool IsFingerprintEnabled() => false;
        }

        private class Clipboard : IClipboardService
        {
            private readonly Phone _phone;

            public Clipboard(Phone phone)
            {
                _phone = phone;
            }

            public void SetText(string text)
            {
                File.WriteAllText(Path.Combine(_phone.DataFolder, "clipboard.txt"), text);
                _phone.Log("clipboard: " + text);
            }

            public void SetImage(byte[] image)
            {
                File.WriteAllBytes(Path.Combine(_phone.DataFolder, "clipboard.img"), image);
                _phone.Log($"clipboard: image of {image.Length} bytes");
            }
        }

        private class ShareSheet : IShare
        {
            private readonly Phone _phone;

            public ShareSheet(Phone phone)
            {
                _phone = phone;
            }

            public Task ShareAsync(Uri uri, string title)
            {
                File.AppendAllText(Path.Combine(_phone.DataFolder, "shared.txt"), uri + Environment.NewLine);
                _phone.Log($"shared \"{title}\": {uri}");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The pictures are the files in the Pictures folder of the phone's data folder.
        /// </summary>
        private class Gallery : IMediaService
        {
            private readonly Phone _phone;

            public Gallery(Phone phone)
            {
                _phone = phone;
            }

            public bool IsCameraAvailable => false;

            public async Task<MediaFile> PickMediaAsync()
            {
                var folder = Directory.CreateDirectory(Path.Combine(_phone.DataFolder, "Pictures")).FullName;
                var chosen = await _phone.ChooseAsync("Pictures", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name));
                return chosen == null ? null : new ImageMediaFile { Name = chosen, Stream = File.OpenRead(Path.Combine(folder, chosen)) };
            }

            public Task<MediaFile> TakePhotoAsync() => Task.FromResult<MediaFile>(null);
        }

        private class ImageService : IImageService
        {
            public Task<byte[]> ResizeImageAsync(byte[] image, float maxWidth, float maxHeight) => Task.Run(() =>
            {
                using var bitmap = SKBitmap.Decode(image);
                var scale = Math.Min(1, Math.Min(maxWidth / bitmap.Width, maxHeight / bitmap.Height));
                using var resized = bitmap.Resize(new SKImageInfo((int)(bitmap.Width * scale), (int)(bitmap.Height * scale)), new SKSamplingOptions(SKFilterMode.Linear));
                return resized.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            });
        }

        private class Keyboard : IKeyboardHelper
        {
            public event EventHandler KeyboardShown;

            public void HideKeyboard()
            {
            }
        }
    }
}

// Part of the phone stand-in: the phone services the chat app looks up, and its start.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MobileClient.Platforms;
using MobileClient.Platforms.Media;
using SkiaSharp;
using Xamarin.Forms;

namespace Phone
{
    public static class ChatPhone
    {
        public static Phone Start(string dataFolder, string server)
        {
            var phone = new Phone(dataFolder);
            Chat.Common.Constants.BaseUri = server;
            Xamarin.Essentials.FileSystem.AppDataDirectory = phone.DataFolder;
            Xamarin.Essentials.Share.Requested += request => phone.Log("shared file " + request.File.FullPath);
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
            return phone;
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

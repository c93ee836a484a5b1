// Stand-in for Xamarin.Essentials Share: the file is handed to the phone stand-in through Requested.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static event Action<ShareFileRequest> Requested;

        /// <summary>
        /// Opens no share sheet, unlike Essentials. It only raises Requested and completes at once.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            Requested?.Invoke(request);
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public ShareFileRequest(ShareFile file)
        {
            File = file;
        }

        public ShareFile File { get; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

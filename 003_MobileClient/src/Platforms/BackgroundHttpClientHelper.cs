using Chat.Common;
using MobileClient.Messaging;

namespace MobileClient.Platforms
{
    public static class BackgroundHttpClientHelper
    {
        /// <summary>
        /// A new client on each call; the caller disposes it.
        /// </summary>
        public static IBackgroundHttpClient Create()
        {
            return new DefaultBackgroundHttpClient();
        }
    }
}

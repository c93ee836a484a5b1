using System;
using Microsoft.AspNetCore.SignalR.Client;

namespace MobileClient
{
    public class RandomRetryPolicy : IRetryPolicy
    {
        private static readonly Random Random = new Random();

        // The amount of time to continue retrying.
        private static readonly TimeSpan MaxRetryTime = TimeSpan.FromDays(1000);
        // The base amount of time to wait before retrying.
        private static readonly TimeSpan BaseRetryTime = TimeSpan.FromSeconds(1);
        // The maximum random offset to add to the retry time.
        private static readonly TimeSpan MaxOffset = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Returning null ends reconnecting. The 1000-day limit makes that practically never
        /// happen.
        /// </summary>
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            if (retryContext.ElapsedTime > MaxRetryTime)
                //Quit retrying after MaxRetryTime
                return null;

            // Add 0-3000 milliseconds to the base retry time.
            int milliseconds = Random.Next((int)MaxOffset.TotalMilliseconds);

            // Random.Next(3000) gives 0–2999, so each delay falls between 1.000 and 3.999 seconds.
            return BaseRetryTime + TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace MobileClient
{
    /// <summary>
    /// Awaiting GetInstance() goes on on the main thread; code already there goes on at once.
    /// </summary>
    public struct MainThreadSwitcher : INotifyCompletion
    {
        public static MainThreadSwitcher GetInstance() => default;

        public MainThreadSwitcher GetAwaiter() => this;

        public bool IsCompleted => !Device.IsInvokeRequired;

        public void OnCompleted(Action continuation) => Device.BeginInvokeOnMainThread(continuation);

        public void GetResult()
        {
        }
    }
}

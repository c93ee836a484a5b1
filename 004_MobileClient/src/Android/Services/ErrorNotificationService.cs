/*
 * Implements IErrorNotificationService with a ShowNotification that ignores its title, message and
 * click callback.
 */
using System;

using MobileClient.Core;
using MobileClient.Core.Services.Mvvm;
using Android.Content;

namespace MobileClient.Android.Services
{
    class ErrorNotificationService : IErrorNotificationService
    {
        public void ShowNotification (string title, string message, Action clicked)
        {
        }
    }
}

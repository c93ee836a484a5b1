/*
 * Registers the Android implementations of the error-notification and message-box service
 * interfaces with InstanceFactory through RegisterSingleton.
 */
using MobileClient.Core;
using MobileClient.Core.Services.Mvvm;
using MobileClient.Core.Services.Mvvm.Platform;
using MobileClient.Android.Services;

namespace MobileClient.Android.Managers
{
	internal static class AndroidServiceRegistry
	{
		public static void RegisterServices()
		{
            InstanceFactory.RegisterSingleton<IErrorNotificationService, ErrorNotificationService>();
			InstanceFactory.RegisterSingleton<IMessageBoxService, MessageBoxService>();
		}
	}
}

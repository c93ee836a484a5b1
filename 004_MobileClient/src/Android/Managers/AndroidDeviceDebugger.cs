/*
 * Implements the device debugger by writing each message to the console on the main thread; the
 * title is ignored and nothing appears on screen.
 */
using System;
using Android.App;
using MobileClient.Core;

namespace MobileClient.Android.Managers
{
	class AndroidDeviceDebugger : IDeviceDebugger
	{
		Activity activity;

		public AndroidDeviceDebugger(Activity activity)
		{
			if (activity == null)
				throw new ArgumentNullException("context");
			this.activity = activity;
		}

		public void ShowMessage(string title, string message)
		{
			ApplicationManager.OSManager.RunOnMainThread(() =>
			{
				Console.Write(message);
			});
		}
	}
}

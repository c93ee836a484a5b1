/*
 * The Android factory. Each Create method returns a new instance of the Android class for that
 * service, and RegisterServices hands registration to AndroidServiceRegistry.
 */
using MobileClient.Core;

namespace MobileClient.Android.Managers
{
	/// <summary>
	/// Creates the Android managers for ApplicationManager.Init.
	/// </summary>
	class AndroidPlatformFactory : IPlatformFactory
	{
		public OSManager CreateOSManager()
		{
			return new AndroidOSManager();
		}

		public SystemManagerBase CreateSystemManager()
		{
			return new AndroidSystemManager();
		}

		public ISecurityManager CreateSecurityManager()
		{
			return new AndroidSecurityManager();
		}

		public ILocationManager CreateLocationManager()
		{
			return new AndroidLocationManager();
		}

		public IDeviceDebugger CreateDeviceDebugger()
		{
			// The debugger is tied to whatever activity AndroidSystemManager.CurrentActivity holds
			// when this is called.
			return new AndroidDeviceDebugger(AndroidSystemManager.CurrentActivity);
		}

		public void RegisterServices()
		{
			AndroidServiceRegistry.RegisterServices();
		}
	}
}

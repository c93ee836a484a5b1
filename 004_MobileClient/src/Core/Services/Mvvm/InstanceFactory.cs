using System;
using System.Collections.Generic;

namespace MobileClient.Core.Services.Mvvm
{
	/// <summary>
	/// Services the platform registers and the core looks up by interface; each is made once,
	/// when first looked up.
	/// </summary>
	public static class InstanceFactory
	{
		static readonly Dictionary<Type, Lazy<object>> singletons = new Dictionary<Type, Lazy<object>>();

		public static void RegisterSingleton<TInterface, T>() where T : TInterface, new()
		{
			lock (singletons)
				singletons[typeof(TInterface)] = new Lazy<object>(() => new T());
		}

		/// <summary>
		/// The registered service, or null when none is registered.
		/// </summary>
		public static TInterface Resolve<TInterface>() where TInterface : class
		{
			Lazy<object> instance;
			lock (singletons)
				singletons.TryGetValue(typeof(TInterface), out instance);
			return instance == null ? null : (TInterface)instance.Value;
		}
	}

	public interface IErrorNotificationService
	{
		void ShowNotification(string title, string message, Action clicked);
	}
}

using System;
using MobileClient.Core.Services.Mvvm;
using MobileClient.Core.Services.Mvvm.Platform;
using MobileClient.Service;

namespace MobileClient.Core
{
	/// <summary>
	/// Shows errors through the registered IMessageBoxService and writes them to the console.
	/// </summary>
	public class ErrorService
	{
		const string title = "Error";

		/// <summary>
		/// Logs the exception and shows its message. The records server's refusals are shown
		/// plainly; any other error also offers its details (and a bug report).
		/// </summary>
		public void ShowException(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			ex = Unwrap(ex);
			Log(ex);
			var messageBox = InstanceFactory.Resolve<IMessageBoxService>();
			if (messageBox != null)
				messageBox.ShowErrorAsync(title, ex.Message, ex is ServerException ? null : ex.ToString());
		}

		/// <summary>
		/// Logs the exception; with showNotification the registered IErrorNotificationService
		/// shows a notice whose tap shows the error.
		/// </summary>
		public void HandleException(Exception ex, bool showNotification)
		{
			if (ex == null)
				throw new ArgumentNullException("ex");

			ex = Unwrap(ex);
			Log(ex);
			var notifications = InstanceFactory.Resolve<IErrorNotificationService>();
			if (showNotification && notifications != null)
				notifications.ShowNotification(title, ex.Message, () => ShowException(ex));
		}

		static Exception Unwrap(Exception ex)
		{
			while (ex is AggregateException && ex.InnerException != null)
				ex = ex.InnerException;
			return ex;
		}

		static void Log(Exception ex)
		{
			if (ApplicationManager.OSManager != null)
				ApplicationManager.OSManager.ConsoleWriteLine(ex.ToString());
			else
				Console.WriteLine(ex);
		}
	}

	public static class ServiceLocator
	{
		/// <summary>
		/// The running application's error service.
		/// </summary>
		public static ErrorService ErrorService
		{
			get { return ApplicationManager.Current.ErrorService; }
		}
	}
}

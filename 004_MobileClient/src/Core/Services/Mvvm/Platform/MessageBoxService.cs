using System.Threading.Tasks;
using MobileClient.Core.Resources;

namespace MobileClient.Core.Services.Mvvm.Platform
{
	public enum MessageResult
	{
		Button1,
		Button2,
		Button3,
		Cancel
	}

	public interface IMessageBoxService
	{
		Task<MessageResult> ShowMessageAsync(string title, string message);
		Task<MessageResult> ShowMessageAsync(string title, string message, string button1, string button2, string button3);
		Task ShowErrorAsync(string title, string message, string messageDetail);
	}

	/// <summary>
	/// A platform's message box: it shows the five-argument message; the rest is built on it.
	/// </summary>
	public abstract class MessageBoxServiceBase : IMessageBoxService
	{
		public abstract Task<MessageResult> ShowMessageAsync(string title, string message, string button1, string button2, string button3);

		/// <summary>
		/// The message with one OK button.
		/// </summary>
		public Task<MessageResult> ShowMessageAsync(string title, string message)
		{
			return ShowMessageAsync(title, message, CoreResources.OK, null, null);
		}

		public virtual Task ShowErrorAsync(string title, string message, string messageDetail)
		{
			return ShowMessageAsync(title, message);
		}
	}
}

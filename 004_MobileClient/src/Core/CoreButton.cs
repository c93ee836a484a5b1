using System;

namespace MobileClient.Core
{
	/// <summary>
	/// A button a screen shows with its title; Invoke runs it.
	/// </summary>
	public class CoreButton
	{
		readonly Action action;

		public CoreButton(string title, Action action)
		{
			Title = title;
			this.action = action;
		}

		public string Title { get; private set; }

		public void Invoke()
		{
			action();
		}
	}
}

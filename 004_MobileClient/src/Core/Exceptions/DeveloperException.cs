using System;

namespace MobileClient.Core.Exceptions
{
	/// <summary>
	/// A fault in how the app or its configuration uses the core, not the user's.
	/// </summary>
	public class DeveloperException : Exception
	{
		public DeveloperException(string message)
			: base(message)
		{
		}
	}
}

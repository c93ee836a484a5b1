using System;

namespace MobileClient.Core
{
	/// <summary>
	/// An action the screens run. Execute always runs it; ExecuteIfPossible only when CanExecute
	/// allows the parameter.
	/// </summary>
	public class Command
	{
		readonly Action<object> execute;
		readonly Func<object, bool> canExecute;

		public Command(Action execute, Func<bool> canExecute = null)
			: this(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute())
		{
		}

		public Command(Action<object> execute, Func<object, bool> canExecute = null)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute(parameter);
		}

		public void Execute()
		{
			Execute(null);
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}

		public bool ExecuteIfPossible()
		{
			return ExecuteIfPossible(null);
		}

		public bool ExecuteIfPossible(object parameter)
		{
			if (!CanExecute(parameter))
				return false;

			Execute(parameter);
			return true;
		}
	}

	/// <summary>
	/// A command whose parameter is a T: it cannot execute with null or another type.
	/// </summary>
	public class Command<T> : Command
	{
		public Command(Action<T> execute, Func<T, bool> canExecute = null)
			: base(p => execute((T)p), p => p is T && (canExecute == null || canExecute((T)p)))
		{
		}
	}
}

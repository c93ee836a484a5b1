using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileClient.Core.Tasks
{
	/// <summary>
	/// The progress of a running task: Progress runs from 0 to 1.
	/// </summary>
	public interface ITaskResult
	{
		string Title { get; }
		double Progress { get; }
		string StatusText { get; }
	}

	/// <summary>
	/// A task's progress, raising PropertyChanged (from the task's thread) as it goes.
	/// </summary>
	public class TaskResult : ITaskResult, INotifyPropertyChanged
	{
		string title;
		double progress;
		string statusText;

		public event PropertyChangedEventHandler PropertyChanged;

		public TaskResult(string title)
		{
			this.title = title;
		}

		public string Title
		{
			get { return title; }
			set { Set(ref title, value); }
		}

		public double Progress
		{
			get { return progress; }
			set { Set(ref progress, value); }
		}

		public string StatusText
		{
			get { return statusText; }
			set { Set(ref statusText, value); }
		}

		/// <summary>
		/// Sets the status text and the progress together.
		/// </summary>
		public void Report(string status, double progress)
		{
			StatusText = status;
			Progress = progress;
		}

		void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}

/*
 * Shows the progress bar and status text of the controller's TaskResult. The fragment attaches to
 * the current task result when the view is created and again whenever the controller raises any
 * property change. Each change on the task result posts Refresh to the main thread.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using System.ComponentModel;

namespace MobileClient.Android.Fragments
{
	public class TaskFragment : MControllerFragment<TaskController>
	{
		private ProgressBar progressBar;
		private TextView progressText;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var content = inflater.Inflate(Resource.Layout.taskview, container, false);

			progressBar = content.FindViewById<ProgressBar>(Resource.Id.progressBar);
			progressBar.Max = 100;
			progressBar.Progress = 0;

			progressText = content.FindViewById<TextView>(Resource.Id.progressText);

			// Subscribed here and removed in OnDestroyView, before the base teardown runs.
			Controller.PropertyChanged += Controller_PropertyChanged;

			if (Controller.TaskResult is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskResult_PropertyChanged;
			}

			Refresh();

			return content;
		}

		public override void OnDestroyView()
		{
			Controller.PropertyChanged -= Controller_PropertyChanged;
			if (Controller.TaskResult is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged -= TaskResult_PropertyChanged;
			}

			base.OnDestroyView();
		}

		void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts to every controller property, not only TaskResult, and attaches to whatever
			// task result is current.
			if (Controller.TaskResult is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskResult_PropertyChanged;
			}
		}

		void TaskResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			ApplicationManager.OSManager.RunOnMainThread(() =>
			{
				// With no task result the views keep their last values; progress scales a fraction
				// to the bar maximum of 100, so 0.5 gives 50.
				if (Controller.TaskResult != null)
				{
					progressBar.Progress = (int)(Controller.TaskResult.Progress * 100);
					progressText.Text = Controller.TaskResult.StatusText;
				}
			});
		}

		public override void OnBackPressed()
		{
			// Pressing back only refreshes the progress display.
			Refresh();
		}
	}
}

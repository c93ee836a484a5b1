/*
 * Shows synchronization progress with a start button, a progress bar and a status line. The
 * fragment listens to the controller and, whenever its TaskResult property is replaced, also to
 * the new task result, so either kind of change calls Refresh. Refresh copies the progress and the
 * status text onto the views. Subscriptions are made when the view is created and removed in
 * OnDestroyView.
 */
using System;
using Android.OS;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Data;
using MobileClient.Core.Controllers;
using MobileClient.Core;
using MobileClient.Core.Resources;
using Android.Views;
using System.ComponentModel;
using Android.Widget;

namespace MobileClient.Android.Fragments
{
  public class SyncFragment : MControllerFragment<SynchronizationController>
  {
    private ProgressBar progressBar;
    private TextView progressText;

    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
    }

    public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      var content = inflater.Inflate(Resource.Layout.syncgridview, container, false);
      var startButton = content.FindViewById<Button>(Resource.Id.button1);
      startButton.Text = CoreResources.synchronize;
      // The button only asks the controller to start; progress then arrives through
      // property-change events.
      startButton.Click += delegate { Controller.OnStartSync(); };

			progressBar = content.FindViewById<ProgressBar>(Resource.Id.progressBar);
			progressText = content.FindViewById<TextView>(Resource.Id.progressText);

      progressBar.Max = 100;
      progressBar.Progress = 0;
      progressText.Text = null;



      Controller.PropertyChanged += Controller_PropertyChanged;

			if (Controller.TaskResult is INotifyPropertyChanged)
			{
				((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskResult_PropertyChanged;
			}

			// Shows the state of any task result that exists before the first event arrives.
			Refresh();

      return content;
    }

    public override void OnDestroyView()
    {
      base.OnDestroyView();

      Controller.PropertyChanged -= Controller_PropertyChanged;
      if (Controller.TaskResult is INotifyPropertyChanged)
      {
        ((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged -= TaskResult_PropertyChanged;
      }
    }

    void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only a replaced TaskResult matters here; other controller properties are ignored.
      if (e.PropertyName == "TaskResult")
      {
        if (Controller.TaskResult is INotifyPropertyChanged)
        {
          ((INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskResult_PropertyChanged;
        }

        Refresh();
      }
    }

    void TaskResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      Refresh();
    }

    private void Refresh()
    {
      // Skips the update once the activity is finishing, so nothing is posted for views that are
      // going away.
      if (this.Activity.IsFinishing)
        return;

      // Task results report from a worker thread, so the views are set on the main thread.
      ApplicationManager.OSManager.RunOnMainThread(() =>
      {
      try
      {
				var taskResult = Controller.TaskResult;

					if (taskResult != null)
					{
						// Progress is a fraction scaled to the bar's maximum of 100 and truncated
						// by the cast: 0.427 becomes 42.
						progressBar.Progress = (int)(taskResult.Progress * 100);
						progressText.Text = taskResult.StatusText;
					}
					else
					{
						// With no task result, the bar and the text are reset to empty.
						progressBar.Progress = 0;
						progressText.Text = null;
					}
      }
      catch (Exception ex)
      {
        Controller.AppManager.ErrorService.HandleException(ex, true);
      }
      });
    }
  }
}

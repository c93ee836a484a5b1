using System;
using System.Threading;
using System.Threading.Tasks;

using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Documents;
using MobileClient.Core.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Java.IO;
using MobileClient.Android.Activities;
using MobileClient.Android.Dialogs;
using MobileClient.Android.Fragments;
using MobileClient.Android.Activities.Primitives;
using Android.Support.V4.App;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;

namespace MobileClient.Android.Managers
{
	/// <summary>
	/// An Android implementation of <see cref="IActionHandler"/>.
	/// </summary>
	class AndroidActionHandler : ActionHandlerBase
    {
        /// <summary>
        /// Only one progress dialog is tracked; a second ShowBlockingTaskAsync replaces the
        /// reference and the earlier dialog is no longer dismissed.
        /// </summary>
        Dialog currentBlockingTask;

		/// <summary>
		/// Gets the Android <see cref="global::Android.App.Activity"/>.
		/// </summary>
		/// <value>The Android <see cref="global::Android.App.Activity"/>.</value>
		protected Activity Activity
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AndroidActionHandler"/> class.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="activity"/> is <c>null</c>.</exception>
		/// <param name="activity">The Android <see cref="Activity"/>.</param>
		public AndroidActionHandler (Activity activity)
		{
			if (activity == null)
			{
				throw new ArgumentNullException ("activity");
			}

			this.Activity = activity;
		}

		/// <summary>
		/// Shows the <see cref="Activity"/> for the specified <see cref="Controller"/>.
		/// </summary>
		/// <param name="controller">The <see cref="Controller"/>.</param>
		/// <param name="activityType">The <see cref="Activity"/> <see cref="Type"/>.</param>
		protected virtual void ShowActivity (Controller controller, Type activityType)
		{
			Intent intent = new Intent (this.Activity, activityType);
			// Same controllerid key as used by ActivityMapper.TryGetFragment; the started activity
			// looks the controller up by it.
			intent.PutExtra ("controllerid", DataCache.InsertObject (controller));
			
			this.Activity.StartActivity (intent);
		}

		/// <summary>
		/// Shows the fragment for the specified controller.
		/// </summary>
		/// <param name="controller">The <see cref="Controller"/>.</param>
		protected virtual void ShowFragment (Controller controller, global::Android.Support.V4.App.Fragment fragment)
		{     
			// Only MainActivity hosts fragments itself; any other activity opens a
			// FragmentControllerActivity that builds the fragment from the controller id.
			if (Activity is MainActivity)
			{
				((MainActivity)Activity).ShowFragment (controller, fragment);              
			}
			else
			{
				Intent intent = new Intent(Activity, typeof(FragmentControllerActivity));
				intent.PutExtra ("controllerid", DataCache.InsertObject (controller));
				Activity.StartActivity(intent);
			}
		}

		/// <summary>
		/// Shows the specified <see cref="Controller"/>.
		/// </summary>
		/// <param name="controller">Controller.</param>
		public override void ShowController (Controller controller)
		{
			// Runs on the main thread because fragments and dialogs must be shown from the UI
			// thread; any exception is swallowed, so an unmapped controller shows nothing.
			ApplicationManager.OSManager.RunOnMainThread (delegate {
				try
				{
					var fragment = ActivityMapper.TryGetFragment (controller);

					if ( fragment as BaseDialog != null ) 
					{
						BaseDialog dialog = (BaseDialog)fragment;
                        // From the splash, dismissing the dialog also finishes the splash.
                        if (this.Activity is SplashActivity)
						{
							dialog.DismissEvent += delegate {
								this.Activity.Finish();
							};
						}
						// Casting to FragmentActivity throws if the host is not one; the exception
						// is swallowed below.
						dialog.Show ( ((FragmentActivity)this.Activity).SupportFragmentManager, null);
					}
					else if (fragment != null)
					{
						this.ShowFragment (controller, fragment);
					}
					else
					{
						this.ShowActivity (controller, ActivityMapper.GetActivityType (controller));
					}
				}
				catch (Exception)
				{
					// This shouldn't happen
				}
			});
		}

		/// <summary>
		/// Hack to trigger the back event, since there doesn't appear to be an
		/// easy way to programmatically press the back button.
		/// </summary>
		public override void GoBack ()
		{
			ApplicationManager.OSManager.RunOnMainThread (delegate {
				// Outside MainActivity, going back means closing the current activity.
				if (Activity is MainActivity)
				{
					((MainActivity)Activity).GoBack ();
				}
				else
				{
					this.Activity.Finish ();
				}
			});
		}

		/// <summary>
		/// Shows the specified <see cref="Document"/> in an application that is able to open it.
		/// </summary>
		/// <param name="document">Document.</param>
		public override void ShowDocument (Document document)
		{
			this.ShowDocumentShared (document);
		}
 
		void ShowDocumentShared(Document document)
        {
			ApplicationManager.OSManager.RunOnMainThread(delegate {
				Intent intent = new Intent(Intent.ActionView);
				intent.AddCategory(Intent.CategoryDefault);
				// NewTask is set so the viewer starts in its own task.
				intent.AddFlags(ActivityFlags.NewTask);
			
				Java.IO.File file = new Java.IO.File (document.FilePath); 

				intent.SetDataAndType(global::Android.Net.Uri.FromFile(file), document.MimeType);
				try
				{

					// A chooser lets the user pick the app each time.
					this.Activity.StartActivity (Intent.CreateChooser (intent,null));
				}
				catch (Exception ex)
				{
					ApplicationManager.Current.ErrorService.ShowException (ex);
				}
			});
        }

        /// <summary>
        /// Shows the document for control identifier.
        /// </summary>
        /// <param name="doc">Document.</param>
        /// <param name="controllerId">Control id.</param>
        public override void ShowDocumentForControllerId(Document doc, String controllerId)
        {
            ControllerActivity<DetailController> controllerActivity = this.Activity as ControllerActivity<DetailController>;

            // Opens the document only if the current activity shows a detail controller whose
            // ToString equals controllerId; otherwise the call does nothing.
            if ( controllerActivity != null && controllerActivity.Controller.ToString().Equals(controllerId))
            {
                this.ShowDocumentShared(doc);
            }
        }

		/// <summary>
		/// Shows the specified <see cref="Controller"/> within a dashboard container.
		/// </summary>
		/// <param name="controller">Controller.</param>
		/// <param name="dashboardContainer">Dashboard container.</param>
		public override void ShowController (Controller controller, string dashboardContainer)
		{
			// The container is ignored; the controller is shown as a full screen.
			this.ShowController (controller);
		}

		/// <summary>
		/// Hides the specified <see cref="Controller"/> from within a dashboard container.
		/// </summary>
		/// <param name="controller">Controller.</param>
		/// <param name="dashboardContainer">Dashboard container.</param>
		public override void HideController(Controller controller, string dashboardContainer)
		{
            //do nothing
		}

		/// <summary>
		/// Shows the blocking task async.
		/// </summary>
		/// <returns>The blocking task async.</returns>
		/// <param name="task">Task.</param>
		/// <param name="taskResult">Task result.</param>
		public override async Task ShowBlockingTaskAsync (Task task, ITaskResult taskResult)
		{
            // The body is awaited on the main thread, so the task completes once the dialog exists
            // and a Hide after it finds currentBlockingTask set.
            await Task.Factory.StartNew(delegate
            {
                var dialog = new ProgressDialog(this.Activity);
                dialog.SetMessage(taskResult.Title);
                dialog.Show();

                currentBlockingTask = dialog;
            }, CancellationToken.None, TaskCreationOptions.None, ApplicationManager.OSManager.GetMainTaskScheduler());
        }

		/// <summary>
		/// Hides the blocking task async.
		/// </summary>
		/// <returns>The blocking task async.</returns>
		public override async Task HideBlockingTaskAsync ()
		{
			// Dismiss is called on the calling thread, not posted to the main thread.
			if (currentBlockingTask != null)
            {
                currentBlockingTask.Dismiss();
                currentBlockingTask = null;
            }
        }

        public override void TakePhoto(Action<byte[]> completion, FileshareImageType imageExtensionType, float maxImageSizeInMB, PhotoInputSourceType inputSourceType)
        {
            throw new NotSupportedException();
        }

		public override void ShowDocumentForControllerId(Document doc, string controllerId, ViewController viewController)
		{
			throw new NotSupportedException();
		}
	}

}

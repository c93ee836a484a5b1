using System;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Resources;
using MobileClient.Core.Tasks;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// Uploads the application's local changes, then downloads the server's data, with progress
	/// in TaskResult (a new one for each run).
	/// </summary>
	public class SynchronizationController : Controller
	{
		ITaskResult taskResult;
		Task running;

		public SynchronizationController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
		}

		public ITaskResult TaskResult
		{
			get { return taskResult; }
			private set { SetProperty(ref taskResult, value); }
		}

		public override Task<bool> CanCloseAsync()
		{
			return Task.FromResult(running == null || running.IsCompleted);
		}

		/// <summary>
		/// Starts a synchronization unless one runs; the task ends when it has (errors are shown).
		/// </summary>
		public Task OnStartSync()
		{
			if (running != null && !running.IsCompleted)
				return running;

			var result = new TaskResult(CoreResources.synchronization);
			TaskResult = result;
			return running = Task.Run(async () =>
			{
				try
				{
					await AppManager.SynchronizeAsync(result);
				}
				catch (Exception ex)
				{
					result.StatusText = ex.Message;
					AppManager.ErrorService.ShowException(ex);
				}
			});
		}
	}
}

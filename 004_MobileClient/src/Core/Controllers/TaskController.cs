using System;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Tasks;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// Shows the progress of a long piece of work; its screen cannot close while it runs.
	/// </summary>
	public class TaskController : Controller
	{
		Task running;

		public TaskController(ApplicationManager appManager, string title)
			: base(appManager)
		{
			CaptionRow1 = title;
			TaskResult = new TaskResult(title);
		}

		public ITaskResult TaskResult { get; private set; }

		public override Task<bool> CanCloseAsync()
		{
			return Task.FromResult(running == null || running.IsCompleted);
		}

		/// <summary>
		/// Runs the work off the caller's thread. A failure goes back and shows the error; success
		/// goes back only with goBack.
		/// </summary>
		internal Task RunAsync(Func<TaskResult, Task> work, bool goBack)
		{
			return running = Task.Run(async () =>
			{
				try
				{
					await work((TaskResult)TaskResult);
				}
				catch (Exception ex)
				{
					ActionHandler.GoBack();
					AppManager.ErrorService.ShowException(ex);
					return;
				}
				if (goBack)
					ActionHandler.GoBack();
			});
		}
	}
}

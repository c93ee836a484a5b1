using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Resources;
using MobileClient.Core.Tasks;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// The list of applications, kept in the app's local database, and what can be done with
	/// each: add, edit, delete, reset its data or configuration, rebuild its indices, start it.
	/// </summary>
	public class ApplicationListController : Controller
	{
		readonly List<MCApplication> applications;

		/// <summary>
		/// Raised when the list changed: an application deleted, added or edited.
		/// </summary>
		public event EventHandler ApplicationDeleted;

		public ApplicationListController(ApplicationManager appManager)
			: base(appManager)
		{
			CaptionRow1 = "Applications";
			using (var connection = ApplicationManager.globalConnectionFactory.CreateLocalConnection())
				applications = MCApplication.LoadAll(connection);

			AddApplicationCommand = new Command(() => ActionHandler.ShowController(new ApplicationEditController(AppManager, this, null)));
			EditApplicationCommand = new Command<MCApplication>(app => ActionHandler.ShowController(new ApplicationEditController(AppManager, this, app)));
			DeleteApplicationCommand = new Command<MCApplication>(Delete);
			ResetApplicationCommand = new Command<MCApplication>(app => RunTaskAsync(CoreResources.resetapp, async progress =>
			{
				var manager = new ApplicationManager(app);
				await manager.SignInAsync(progress);
				await manager.ResetDataAsync(progress);
			}, true));
			ResetConfigurationCommand = new Command<MCApplication>(app => RunTaskAsync(CoreResources.ResetConfig, async progress =>
			{
				var manager = new ApplicationManager(app);
				await manager.SignInAsync(progress);
				await manager.LoadConfigurationAsync(true, progress);
			}, true));
			RecreateIndicesCommand = new Command<MCApplication>(RecreateIndices, app => ApplicationManager.DefaultUserType == UserTypes.Administrator);
			StartApplicationCommand = new Command<MCApplication>(app => RunTaskAsync(app.Name, progress => ApplicationManager.StartApplicationAsync(app, progress), false));
		}

		public IList<MCApplication> Applications
		{
			get { return applications.AsReadOnly(); }
		}

		public Command AddApplicationCommand { get; private set; }
		public Command EditApplicationCommand { get; private set; }
		public Command DeleteApplicationCommand { get; private set; }
		public Command ResetApplicationCommand { get; private set; }
		public Command ResetConfigurationCommand { get; private set; }
		/// <summary>For administrators only.</summary>
		public Command RecreateIndicesCommand { get; private set; }
		public Command StartApplicationCommand { get; private set; }

		/// <summary>
		/// Stores an application added or edited in the edit controller.
		/// </summary>
		internal void Save(MCApplication application)
		{
			using (var connection = ApplicationManager.globalConnectionFactory.CreateLocalConnection())
				application.Save(connection);
			if (!applications.Contains(application))
				applications.Add(application);
			ApplicationDeleted?.Invoke(this, EventArgs.Empty);
		}

		void Delete(MCApplication application)
		{
			using (var connection = ApplicationManager.globalConnectionFactory.CreateLocalConnection())
				application.Delete(connection);
			applications.Remove(application);
			new ApplicationManager(application).DeleteFiles();
			ApplicationDeleted?.Invoke(this, EventArgs.Empty);
		}

		void RecreateIndices(MCApplication application)
		{
			try
			{
				new ApplicationManager(application).RecreateIndices();
			}
			catch (Exception ex)
			{
				AppManager.ErrorService.ShowException(ex);
			}
		}

		/// <summary>
		/// Shows a task controller while the work runs. It goes back when the work failed (and the
		/// error is shown), or when it is done and goBack is set.
		/// </summary>
		Task RunTaskAsync(string title, Func<TaskResult, Task> work, bool goBack)
		{
			var task = new TaskController(AppManager, title) { ActionHandler = ActionHandler };
			ActionHandler.ShowController(task);
			return task.RunAsync(work, goBack);
		}
	}
}

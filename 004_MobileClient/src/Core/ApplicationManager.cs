using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Exceptions;
using MobileClient.Core.Model;
using MobileClient.Core.Tasks;
using MobileClient.Providers;
using MobileClient.Service;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core
{
	/// <summary>
	/// The static members hold what lives as long as the process: the platform's managers, the
	/// global action handler, the settings and the application list. An instance is one running
	/// application (Current): its configuration, local data and records server session. When
	/// none runs, Current is an instance without an application.
	/// </summary>
	public class ApplicationManager
	{
		const string configurationFile = "configuration.json";
		const string dataFile = "data.db";

		#region Process

		public static bool IsInitialized { get; private set; }
		public static OSManager OSManager { get; private set; }
		public static SystemManagerBase SystemManager { get; private set; }
		public static ISecurityManager SecurityManager { get; private set; }
		public static ILocationManager LocationManager { get; private set; }
		public static IDeviceDebugger DeviceDebugger { get; private set; }

		/// <summary>Shows the application list and the main controllers (set by Init and Start).</summary>
		public static IActionHandler GlobalActionHandler { get; private set; }

		public static AppSettings Settings { get; private set; }

		/// <summary>The app's own database: the application list and the settings.</summary>
		public static IConnectionFactory globalConnectionFactory;

		/// <summary>The records server's address (the phone's --server sets it).</summary>
		public static string ServerUrl { get; set; } = "https://records-server.example";

		public static ApplicationManager Current { get; private set; } = new ApplicationManager(null);

		public static ApplicationListController ApplicationList { get; private set; }

		public static UserTypes DefaultUserType
		{
			get { return Settings == null ? UserTypes.User : Settings.UserType; }
		}

		/// <summary>
		/// Takes the platform's managers and registers its services; later calls change nothing.
		/// </summary>
		public static void Init(IPlatformFactory platformFactory, IActionHandler actionHandler)
		{
			if (IsInitialized)
				return;

			OSManager = platformFactory.CreateOSManager();
			SystemManager = platformFactory.CreateSystemManager();
			SecurityManager = platformFactory.CreateSecurityManager();
			LocationManager = platformFactory.CreateLocationManager();
			DeviceDebugger = platformFactory.CreateDeviceDebugger();
			platformFactory.RegisterServices();
			GlobalActionHandler = actionHandler;

			OSManager.CreateDirectory(OSManager.GetBasePath());
			globalConnectionFactory = new ConnectionFactory(OSManager.CombinePath(OSManager.GetBasePath(), "MobileClient.db"));
			using (var connection = globalConnectionFactory.CreateLocalConnection())
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = MCApplication.CreateTableSql + "; " + AppSettings.CreateTableSql;
					command.ExecuteNonQuery();
				}
				Settings = AppSettings.Load(connection);
			}
			ApplicationList = new ApplicationListController(Current);
			IsInitialized = true;
		}

		/// <summary>
		/// Shows, through the given handler, the running application's main controller, or else
		/// the application list.
		/// </summary>
		public static void Start(IActionHandler actionHandler)
		{
			if (!IsInitialized)
				throw new DeveloperException("ApplicationManager.Init must run before Start.");

			GlobalActionHandler = actionHandler;
			if (Current.MainController != null)
				actionHandler.ShowController(Current.MainController);
			else
				actionHandler.ShowController(ApplicationList);
		}

		/// <summary>
		/// Signs in, takes the stored configuration and data (fetching them on the first start) and
		/// shows the application's main controller.
		/// </summary>
		internal static async Task StartApplicationAsync(MCApplication application, TaskResult progress)
		{
			var manager = new ApplicationManager(application);
			await manager.SignInAsync(progress).ConfigureAwait(false);
			await manager.LoadConfigurationAsync(false, progress).ConfigureAwait(false);
			if (!manager.Data.HasData)
				await manager.DownloadAsync(progress).ConfigureAwait(false);

			manager.MainController = new MainController(manager);
			Current = manager;
			GlobalActionHandler.ShowController(manager.MainController);
		}

		/// <summary>
		/// Leaves the running application and shows the application list.
		/// </summary>
		public static void Logout()
		{
			Current = new ApplicationManager(null);
			GlobalActionHandler.ShowController(ApplicationList);
		}

		#endregion

		#region Application

		public MCApplication Application { get; private set; }
		public AppConfiguration Configuration { get; private set; }
		public LocalDataProvider Data { get; private set; }
		public RecordsServerClient Server { get; private set; }
		public ErrorService ErrorService { get; private set; }
		public ResourceManager ResourceManager { get; private set; }
		public MainController MainController { get; private set; }

		internal ApplicationManager(MCApplication application)
		{
			Application = application;
			ErrorService = new ErrorService();
			ResourceManager = new ResourceManager();
			if (application != null)
				Server = new RecordsServerClient(ServerUrl);
		}

		string AppPath
		{
			get { return OSManager.GetAppPath(Application, ApplicationPath.Root); }
		}

		/// <summary>
		/// Signs in on the records server; the application takes the server's name for it.
		/// </summary>
		internal async Task SignInAsync(TaskResult progress)
		{
			progress.Report("Signing in", 0.05);
			var result = await Server.SignInAsync(Application.ProductKey, Application.Username, Application.Password).ConfigureAwait(false);
			Application.Name = result.Application;
			Settings.UserType = result.UserType;
			using (var connection = globalConnectionFactory.CreateLocalConnection())
			{
				Application.Save(connection);
				Settings.Save(connection);
			}
		}

		/// <summary>
		/// Takes the stored configuration, or fetches and stores it (always with reload), and opens
		/// the local data for it.
		/// </summary>
		internal async Task LoadConfigurationAsync(bool reload, TaskResult progress)
		{
			var path = OSManager.CombinePath(AppPath, configurationFile);
			string json;
			if (!reload && OSManager.FileExists(path))
			{
				using (var reader = new StreamReader(OSManager.OpenFile(path, FileMode.Open, FileAccess.Read)))
					json = reader.ReadToEnd();
			}
			else
			{
				progress.Report("Fetching the configuration", 0.1);
				json = await Server.GetConfigurationAsync().ConfigureAwait(false);
				OSManager.CreateDirectory(AppPath);
				using (var writer = new StreamWriter(OSManager.OpenFile(path, FileMode.Create, FileAccess.Write)))
					writer.Write(json);
			}
			Configuration = AppConfiguration.Parse(json);
			Data = new LocalDataProvider(new ConnectionFactory(OSManager.CombinePath(AppPath, dataFile)), Configuration);
			Data.CreateTables();
		}

		/// <summary>
		/// Drops the local data and fetches it again.
		/// </summary>
		internal async Task ResetDataAsync(TaskResult progress)
		{
			await LoadConfigurationAsync(false, progress).ConfigureAwait(false);
			OSManager.DeleteFile(OSManager.CombinePath(AppPath, dataFile));
			Data.CreateTables();
			await DownloadAsync(progress).ConfigureAwait(false);
		}

		/// <summary>
		/// Uploads the local changes, then downloads every table.
		/// </summary>
		public async Task SynchronizeAsync(TaskResult progress)
		{
			var tables = Configuration.Tables;
			for (int i = 0; i < tables.Count; i++)
			{
				progress.Report("Uploading " + tables[i].Name, 0.5 * i / tables.Count);
				JArray rows, deleted;
				Data.GetChanges(tables[i], out rows, out deleted);
				if (rows.Count == 0 && deleted.Count == 0)
					continue;
				await Server.UploadAsync(tables[i].Name, rows, deleted).ConfigureAwait(false);
				Data.AcceptChanges(tables[i], rows.Select(r => (string)r["id"]).Concat(deleted.Select(d => (string)d)));
			}
			await DownloadAsync(progress).ConfigureAwait(false);
		}

		async Task DownloadAsync(TaskResult progress)
		{
			var tables = Configuration.Tables;
			for (int i = 0; i < tables.Count; i++)
			{
				progress.Report("Downloading " + tables[i].Name, 0.5 + 0.5 * i / tables.Count);
				Data.ReplaceRows(tables[i], await Server.GetRowsAsync(tables[i].Name).ConfigureAwait(false));
			}
			progress.Report("Done", 1);
		}

		/// <summary>
		/// Rebuilds the indices of the local data, where there is any.
		/// </summary>
		internal void RecreateIndices()
		{
			var path = OSManager.CombinePath(AppPath, dataFile);
			if (OSManager.FileExists(path))
				new LocalDataProvider(new ConnectionFactory(path), null).RecreateIndices();
		}

		/// <summary>
		/// Removes the application's local files.
		/// </summary>
		internal void DeleteFiles()
		{
			OSManager.DeleteDirectory(AppPath);
		}

		public Controller CreateController(string viewName)
		{
			return CreateController(Configuration.GetView(viewName));
		}

		/// <summary>
		/// Makes the controller the view's type names: type List → Controllers.ListController,
		/// made with (this, view).
		/// </summary>
		public Controller CreateController(MobileView view)
		{
			var type = typeof(ApplicationManager).Assembly.GetType("MobileClient.Core.Controllers." + view.Type + "Controller");
			if (type == null || !typeof(Controller).IsAssignableFrom(type))
				throw new DeveloperException(string.Format("The view '{0}' has an unknown type '{1}'.", view.Name, view.Type));
			return (Controller)Activator.CreateInstance(type, this, view);
		}

		/// <summary>
		/// Sends the message with the device's details to the records server; a failure is logged.
		/// </summary>
		public void SendBugReport(string message)
		{
			SendBugReportAsync(message).ContinueWith(t => ErrorService.HandleException(t.Exception, false), TaskContinuationOptions.OnlyOnFaulted);
		}

		public async Task SendBugReportAsync(string message)
		{
			var server = Server ?? new RecordsServerClient(ServerUrl);
			await server.SendBugReportAsync(new JObject
			{
				["application"] = Application == null ? null : Application.Name,
				["user"] = Application == null ? null : Application.Username,
				["message"] = message,
				["device"] = OSManager.GetMachineName(),
				["deviceType"] = OSManager.GetMachineType(),
				["os"] = OSManager.OsVersion,
				["client"] = OSManager.ClientVersion,
			}).ConfigureAwait(false);
		}

		#endregion
	}

	/// <summary>
	/// The application's images, from the platform's image assets.
	/// </summary>
	public class ResourceManager
	{
		public object GetImage(string name)
		{
			return name == null ? null : ApplicationManager.OSManager.GetImageAsset(name);
		}

		public object GetBackgroundImage()
		{
			return GetImage("background");
		}
	}
}

/*
 * Holds the edit form for one MCApplication and its two commands. Save passes the application to
 * the list controller's Save, and Cancel asks the action handler to go back.
 */
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Resources;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// Adds an application (Application null) or edits one; an existing application keeps its
	/// product key.
	/// </summary>
	public class ApplicationEditController : Controller
	{
		public ApplicationEditController(ApplicationManager appManager, ApplicationListController list, MCApplication application)
			: base(appManager)
		{
			Application = application;
			// A new entry is titled with the resource text for adding, and an existing one with
			// its name.
			CaptionRow1 = application == null ? CoreResources.addnew : application.Name;
			if (application != null)
			{
				AppKey = application.ProductKey;
				AppUsername = application.Username;
				AppPassword = application.Password;
			}

			SaveCommand = new Command(() =>
			{
				// A new application takes both its product key and its name from AppKey. An
				// existing one keeps its own key and name, so an edited AppKey is ignored and only
				// the credentials are copied onto it.
				var app = Application ?? new MCApplication { ProductKey = AppKey, Name = AppKey };
				app.Username = AppUsername;
				app.Password = AppPassword;
				list.Save(app);
			});
			CancelCommand = new Command(() => ActionHandler.GoBack());
		}

		public MCApplication Application { get; private set; }
		public string AppKey { get; set; }
		public string AppUsername { get; set; }
		public string AppPassword { get; set; }
		public Command SaveCommand { get; private set; }
		public Command CancelCommand { get; private set; }
	}
}

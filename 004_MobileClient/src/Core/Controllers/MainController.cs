using System;
using System.Collections.Generic;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// The running application's main screen: the configured sub views, and the way back to the
	/// application list.
	/// </summary>
	public class MainController : Controller
	{
		public MainController(ApplicationManager appManager)
			: base(appManager)
		{
			CaptionRow1 = appManager.Application.Name;
			SubViewSelectedCommand = new Command<MobileView>(view =>
			{
				try
				{
					ActionHandler.ShowController(AppManager.CreateController(view));
				}
				catch (Exception ex)
				{
					AppManager.ErrorService.ShowException(ex);
				}
			});
			ShowApplicationListCommand = new Command(ApplicationManager.Logout);
		}

		/// <summary>The views the configuration's "main" names, in its order.</summary>
		public IList<MobileView> SubViews
		{
			get { return AppManager.Configuration.MainViews; }
		}

		/// <summary>Shows the controller of the given MobileView.</summary>
		public Command SubViewSelectedCommand { get; private set; }

		/// <summary>Logs out.</summary>
		public Command ShowApplicationListCommand { get; private set; }
	}
}

using System.Collections.Generic;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Resources;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// The app's settings (ApplicationManager.Settings, which the screen edits and saves) and
	/// buttons: synchronize the running application, log out.
	/// </summary>
	public class SettingsController : Controller
	{
		public SettingsController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			Buttons = new List<CoreButton>
			{
				new CoreButton(CoreResources.synchronize, () => ActionHandler.ShowController(
					new SynchronizationController(AppManager, null) { CaptionRow1 = CoreResources.synchronization })),
				new CoreButton(CoreResources.Logout, () =>
				{
					ActionHandler.GoBack();
					ApplicationManager.Logout();
				}),
			};
		}

		public IList<CoreButton> Buttons { get; private set; }
	}
}

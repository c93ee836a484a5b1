/*
 * Routes controllers and fragments to MainActivity when that is the current activity, and
 * otherwise falls back to the base handler.
 */
using MobileClient.Core.Controllers.Abstract;
using Fragment = Android.Support.V4.App.Fragment;
using Android.App;
using MobileClient.Android.Activities;
using MobileClient.Core.Controllers;

namespace MobileClient.Android.Managers
{
	class GlobalActionHandler : AndroidActionHandler
	{
		public GlobalActionHandler(Activity activity) : base(activity)
		{
		}

		public override void ShowController(Controller controller)
		{
			if (Activity is MainActivity)
			{
				((MainActivity)Activity).SupportFragmentManager.PopBackStackImmediate(null, global::Android.Support.V4.App.FragmentManager.PopBackStackInclusive);
				if (controller is MainController)
				{
					((MainActivity)Activity).SetMainController((MainController)controller);
					return;
				}
				else
				{
					((MainActivity)Activity).SetMainController(null);
				}
			}
			base.ShowController(controller);
		}

		protected override void ShowFragment(Controller controller, Fragment fragment)
		{
			if (Activity is MainActivity)
			{
				((MainActivity)Activity).ShowFragment(controller, fragment);
			}
			else
			{
				base.ShowFragment(controller, fragment);
			}
		}
	}
}

/*
 * Shows fragments as popups in the main activity's PopupArea through its support fragment manager.
 * Only MFragment instances are shown; any other fragment is ignored without error, and the base
 * handler is not consulted.
 */
using System;
using MobileClient.Android.Activities;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core.Controllers.Abstract;
using Fragment = Android.Support.V4.App.Fragment;

namespace MobileClient.Android.Managers
{
	class MainActionHandler : AndroidActionHandler
	{
		MainActivity activity;

		public MainActionHandler(MainActivity activity) : base(activity)
		{
			if (activity == null)
				throw new ArgumentNullException("activity");

			this.activity = activity;
		}

		protected override void ShowFragment(Controller controller, Fragment fragment)
		{
			var mFragment = fragment as MFragment;
			if (mFragment != null)
				mFragment.Show(Resource.Id.PopupArea, activity.SupportFragmentManager);
		}
	}
}

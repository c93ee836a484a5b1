/*
 * Ties an action handler to the fragment that owns it. When the activity is a
 * FragmentControllerActivity, new fragments are offered to it together with the owning fragment,
 * and going back finishes the owning fragment. If the activity is of another type, or declines to
 * show the fragment, the base handler's behaviour is used instead.
 */
using System;
using Android.App;
using MobileClient.Android.Activities.Primitives;
using MobileClient.Core.Controllers.Abstract;
using Fragment = Android.Support.V4.App.Fragment;

namespace MobileClient.Android.Managers
{
	class FragmentActionHandler : AndroidActionHandler
	{
		protected Fragment Fragment
		{
			get;
			private set;
		}

		public FragmentActionHandler(Fragment fragment, Activity activity) : base(activity)
		{
			if (fragment == null)
				throw new ArgumentNullException("fragment");

			Fragment = fragment;
		}

		protected override void ShowFragment(Controller controller, Fragment fragment)
		{
			if ((Activity is FragmentControllerActivity) && ((FragmentControllerActivity)Activity).ShowFragment(controller, fragment, Fragment))
				return;
			base.ShowFragment(controller, fragment);
		}

		public override void GoBack()
		{
			if (Activity is FragmentControllerActivity)
			{
				((FragmentControllerActivity)Activity).FinishFragment(Fragment);
			}
			else
			{
				base.GoBack();
			}
		}
	}
}

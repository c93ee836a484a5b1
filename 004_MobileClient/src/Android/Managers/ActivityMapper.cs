using System;

using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Android.Activities;

using ApplicationListFragment = MobileClient.Android.Fragments.ApplicationListFragment;
using WebFragment = MobileClient.Android.Fragments.WebFragment;

using AndroidFragment = MobileClient.Android.Fragments.Primitives.MFragment;
using MobileClient.Android.Dialogs;
using MobileClient.Android.Fragments;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Android.Activities.Primitives;

namespace MobileClient.Android.Managers
{
	/// <summary>
	/// A map from shared controllers (MobileClient.Core.Controllers) to their corresponding Android activities/views.
	/// </summary>
	static class ActivityMapper
	{
		/// <summary>
		/// Gets the <see cref="Activity"/> <see cref="Type"/> corresponding to the specified <see cref="Controller"/>.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"><paramref name="controller"/> is <c>null</c>.</exception>
		/// <returns>The Android <see cref="Activity"/> <see cref="Type"/>, or <c>null</c> if none was found.</returns>
		public static Type TryGetActivityType (Controller controller)
		{
			// Activity types are matched before fragments only in GetActivityType; ShowController
			// tries fragments first.
			if (controller == null)
			{
				throw new ArgumentNullException ("controller");
			}

			if (controller is SuperSearchController)
			{
				return typeof (SuperSearchActivity);
			}
					
			if (controller is SettingsController)
			{
				// Only these two controllers have their own activity; every other controller must
				// be mapped to a fragment or GetActivityType throws.
				return typeof (SettingsActivity2);
			}

			return null;
		}

		/// <summary>
		/// Gets the <see cref="Activity"/> <see cref="Type"/> corresponding to the specified <see cref="Controller"/>.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"><paramref name="controller"/> is <c>null</c>.</exception>
		/// <exception cref="System.Exception">A corresponding <see cref="Activity"/> <see cref="Type"/> was not found.</exception>
		/// <returns>The Android <see cref="Activity"/> <see cref="Type"/>.</returns>
		public static Type GetActivityType (Controller controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException ("controller");
			}

			var type = TryGetActivityType (controller);

			if (type != null)
			{
				return type;
			}

			throw new Exception (string.Format ("Unknown controller type: {0}", controller.GetType ().FullName));
		}

		/// <summary>
		/// Tries to get the fragment.
		/// </summary>
		/// <returns>The fragment.</returns>
		/// <param name="controller">Controller.</param>
		public static global::Android.Support.V4.App.Fragment TryGetFragment (Controller controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException ("controller");
			}

			global::Android.OS.Bundle arguments = new global::Android.OS.Bundle ();
			// The controller is stored in DataCache and only its id goes into the bundle, because
			// a Bundle can hold only parcelable values; the fragment looks it up by this key.
			arguments.PutString ("controllerid", DataCache.InsertObject (controller));

			// Checks use "is", so order matters: a controller deriving from more than one of these
			// types gets the first match.
			if (controller is ApplicationListController)
			{
				return MFragment.Instantiate<ApplicationListFragment> (arguments);
			}

			if (controller is ApplicationEditController)
			{
				return MFragment.Instantiate<ApplicationEditDialog> (arguments);
			}

			if (controller is TaskController)
			{
				return MFragment.Instantiate<TaskFragment> (arguments);
			}

			if (controller is EditFieldController)
			{
				return MFragment.Instantiate<EditFieldDialog> (arguments);
			}

			if (controller is LookupController)
			{
				return MFragment.Instantiate<LookupDialog> (arguments);
			}

			if (controller is DocumentListController)
			{
				return MFragment.Instantiate<DocumentListFragment> (arguments);
			}

			if (controller is DocumentPreviewController)
			{
				return MFragment.Instantiate<DocumentPreviewFragment> (arguments);
			}

			if (controller is ShortcutController)
			{
				return MFragment.Instantiate<ShortcutFragment> (arguments);
			}

			if (controller is DashboardController)
			{
				return MFragment.Instantiate<DashboardFragment> (arguments);
			}

			if (controller is TileController)
			{
				return MFragment.Instantiate<TileFragment> (arguments);
			}

			if (controller is CalendarController)
			{
				return MFragment.Instantiate<CalendarFragment> (arguments);
			}

			// More general controller types are checked last; moving them earlier could catch
			// subclasses that map to more specific fragments.
			if (controller is ListController)
			{
				return MFragment.Instantiate<ListFragment>(arguments);
			}

			if (controller is DetailController)
			{
				return MFragment.Instantiate<DetailFragment>(arguments);
			}

			if (controller is ChartController)
			{
				return MFragment.Instantiate<ChartFragment>(arguments);
			}

			if (controller is SchedulerController)
			{
				return MFragment.Instantiate<SchedulerFragment2>(arguments);
			}

			if (controller is SynchronizationController)
			{
				return MFragment.Instantiate<SyncFragment>(arguments);
			}

			if (controller is WebController)
			{
				return MFragment.Instantiate<WebFragment>(arguments);
			}

			// The controller was already inserted into DataCache above, even when no fragment
			// matches.
			return null;
		}

		/// <summary>
		/// Gets the fragment.
		/// </summary>
		/// <returns>The fragment.</returns>
		/// <param name="controller">Controller.</param>
		public static global::Android.Support.V4.App.Fragment GetFragment (Controller controller)
		{
			if (controller == null)
			{
				throw new ArgumentNullException ("controller");
			}

			global::Android.Support.V4.App.Fragment fragment = TryGetFragment (controller);

			if (fragment != null)
			{
				return fragment;
			}

			throw new Exception(string.Format ("Unknown controller type: {0}", controller.GetType ().FullName));
		}
	}
}

/*
 * Base Fragment that wraps every lifecycle and options-menu callback in try/catch and forwards it
 * to a virtual OnSafe* hook. By default each hook calls the matching Fragment method. The first
 * exception switches the fragment into error mode: the notification view is shown, the error goes
 * to ServiceLocator.ErrorService, and the options menu is turned off. From then on each callback
 * calls only the base Fragment method. The wrappers are sealed, so subclasses change behaviour
 * only through the OnSafe* hooks.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MobileClient.Core;
using MobileClient.Core.Resources;
using MobileClient.Core.Services.Mvvm;

namespace MobileClient.Android.Fragments.Primitives
{
	public class ErrorHandlerFragment : Fragment
	{
		#region Fields

		/// <summary>
		/// Set by the first exception and never cleared in this class.
		/// </summary>
		private bool exception;
		private ViewFlipper viewFlipper;

		#endregion


		#region Properties

		public bool HasException
		{
			get { return this.exception; }
		}

		#endregion


		#region Private methods

		private void ShowException(Exception ex)
		{
			try
			{
				// Only the first exception is reported, and later ones are dropped. The
				// surrounding catch swallows failures in the reporting itself, so they never
				// escape a lifecycle callback.
				if (this.exception)
					return;
				
				this.exception = true;
				if (this.viewFlipper != null)
					this.viewFlipper.DisplayedChild = 1;
				ServiceLocator.ErrorService.ShowException(ex);
				// Turning the menu off keeps the failed fragment's menu items from being shown or
				// invoked.
				this.HasOptionsMenu = false;
			}
			catch (Exception)
			{
			}
		}

		private View CreateNotification(LayoutInflater inflater, ViewGroup container)
		{
			View view = inflater.Inflate(Resource.Layout.view_error_notification, container, false);
			view.FindViewById<TextView>(Resource.Id.text).Text = CoreResources.ViewErrorNotification;
			return view;
		}

		/// <summary>
		/// A null content means "show the error notification". Content is put in a flipper with
		/// the notification behind it, which ShowException brings to the front.
		/// </summary>
		private View CreateView(LayoutInflater inflater, ViewGroup container, View content)
		{
			if (content == null)
			{
				this.viewFlipper = null;
				return this.CreateNotification(inflater, container);
			}
			else
			{
				// A ViewFlipper shows its first child, the content, until ShowException switches
				// to index 1.
				this.viewFlipper = new ViewFlipper(this.Activity);
				this.viewFlipper.AddView(content);
				// The notification is inflated with the flipper as its parent so it takes the
				// flipper's layout parameters.
				this.viewFlipper.AddView(this.CreateNotification(inflater, this.viewFlipper));
				if (content.Background == null)
				{
					// set default background if none is set in child fragment
					if (AndroidApplication.IsTabletMode)
						content.SetBackgroundResource(Resource.Drawable.rounded_background_white);
					else
						content.SetBackgroundResource(Resource.Drawable.rounded_background_black);
				}
				return this.viewFlipper;
			}
		}

		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		/// <summary>
		/// In error mode the hook is skipped and only Fragment.OnCreate runs. The other callbacks
		/// below follow the same pattern.
		/// </summary>
		public sealed override void OnCreate(Bundle savedInstanceState)
		{
			if (this.exception)
			{
				base.OnCreate(savedInstanceState);
				return;
			}

			try
			{
				this.OnSafeCreate(savedInstanceState);
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		/// <summary>
		/// If an exception is already recorded, the view is the bare notification with no flipper.
		/// CreateView then sets viewFlipper to null, so later errors do not touch a flipper.
		/// </summary>
		public sealed override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (this.exception)
			{
				return this.CreateView(inflater, container, null);
			}

			try
			{
				View content = this.OnSafeCreateView(inflater, container, savedInstanceState);
				return this.CreateView(inflater, container, content);
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
				// When content creation throws, the fragment is now in error mode and gets the
				// bare notification instead of content.
				return this.CreateView(inflater, container, null);
			}
		}

		public sealed override void OnDestroy()
		{
			if (this.exception)
			{
				base.OnDestroy();
				return;
			}

			try
			{
				this.OnSafeDestroy();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnDestroyView()
		{
			if (this.exception)
			{
				base.OnDestroyView();
				return;
			}

			try
			{
				this.OnSafeDestroyView();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnStart()
		{
			if (this.exception)
			{
				base.OnStart();
				return;
			}

			try
			{
				this.OnSafeStart();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnResume()
		{
			if (this.exception)
			{
				base.OnResume();
				return;
			}

			try
			{
				this.OnSafeResume();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnPause()
		{
			if (this.exception)
			{
				base.OnPause();
				return;
			}

			try
			{
				this.OnSafePause();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnStop()
		{
			if (this.exception)
			{
				base.OnStop();
				return;
			}

			try
			{
				this.OnSafeStop();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		/// <summary>
		/// After an exception, ShowException has already set HasOptionsMenu to false, so the base
		/// call here normally adds nothing.
		/// </summary>
		public sealed override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			if (this.exception)
			{
				base.OnCreateOptionsMenu(menu, inflater);
				return;
			}

			try
			{
				this.OnSafeCreateOptionsMenu(menu, inflater);
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnPrepareOptionsMenu(IMenu menu)
		{
			if (this.exception)
			{
				base.OnPrepareOptionsMenu(menu);
				return;
			}

			try
			{
				this.OnSafePrepareOptionsMenu(menu);
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		public sealed override void OnDestroyOptionsMenu()
		{
			if (this.exception)
			{
				base.OnDestroyOptionsMenu();
				return;
			}

			try
			{
				this.OnSafeDestroyOptionsMenu();
			}
			catch (Exception ex)
			{
				this.ShowException(ex);
			}
		}

		#endregion


		#region Interface

		/// <summary>
		/// An override that does not call the base hook also skips the matching Fragment method.
		/// </summary>
		protected virtual void OnSafeCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// If this returns null, CreateView treats it as no content and shows the error
		/// notification.
		/// </summary>
		protected virtual View OnSafeCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		protected virtual void OnSafeDestroy()
		{
			base.OnDestroy();
		}

		protected virtual void OnSafeDestroyView()
		{
			base.OnDestroyView();
		}

		protected virtual void OnSafeStart()
		{
			base.OnStart();
		}

		protected virtual void OnSafeResume()
		{
			base.OnResume();
		}

		protected virtual void OnSafePause()
		{
			base.OnPause();
		}

		protected virtual void OnSafeStop()
		{
			base.OnStop();
		}

		protected virtual void OnSafeCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
		}

		protected virtual void OnSafePrepareOptionsMenu(IMenu menu)
		{
			base.OnPrepareOptionsMenu(menu);
		}

		protected virtual void OnSafeDestroyOptionsMenu()
		{
			base.OnDestroyOptionsMenu();
		}

		#endregion
	}
}

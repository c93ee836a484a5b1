/*
 * Fragments driven by a controller. The non-generic base exposes the controller without its type.
 * The generic class resolves the controller from DataCache by "controllerid", gives it a
 * FragmentActionHandler, and creates a BindingManager. The view can be wrapped in a dashboard
 * frame whose header is bound to CaptionRow1. OnResume and OnPause call the controller's OnShow
 * and OnHide, and back presses run GoBackCommand unless the fragment is in error mode.
 */
using System;
using System.Linq.Expressions;
using Android.OS;
using Android.Views;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Android.Managers;
using MvvmBase.DataBinding;
using Android.Widget;
using TAndroid = Android.Views.View;

namespace MobileClient.Android.Fragments.Primitives
{
	public abstract class MControllerFragment : MFragment
	{
		#region Abstract methods

		public abstract Controller GetController();

		#endregion
	}

	public class MControllerFragment<T> : MControllerFragment where T : Controller
	{
		#region Properties

		public T Controller { get; private set; }

		/// <summary>
		/// Created in OnCreate, and null until then.
		/// </summary>
		public BindingManager<T> BindingManager { get; private set; }

		#endregion


		#region Implementation of MControllerFragment

		public override Controller GetController()
		{
			return this.Controller;
		}

		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		/// <summary>
		/// This overrides the virtual OnCreate from ErrorHandlerFragment2, so it runs inside the
		/// error wrapper. The ArgumentNullException below is therefore shown as the error
		/// notification rather than crashing.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			if (this.Arguments == null)
				throw new ArgumentNullException("Arguments");

			this.Controller = DataCache.GetObject<T>(this.Arguments.GetString("controllerid"));
			this.Controller.ActionHandler = new FragmentActionHandler(this, this.Activity);
			this.BindingManager = new BindingManager<T>(this.Controller);
		}

		/// <summary>
		/// Sealed; subclasses supply their content through OnCreateViewOverride. Arguments is not
		/// checked here because OnCreate already required it, and after a failure the wrapper never
		/// calls this method.
		/// </summary>
		public sealed override TAndroid OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			if (this.Arguments.GetBoolean("adddashboarddecorator"))
			{
				var view = inflater.Inflate(Resource.Layout.dashboard_element, container, false);
				var text = view.FindViewById<TextView>(Resource.Id.header);
				var content = view.FindViewById<FrameLayout>(Resource.Id.content);
				var innerView = this.OnCreateViewOverride(inflater, content, savedInstanceState);
				content.AddView(innerView);
				// Keeps the dashboard header text in step with the controller's CaptionRow1.
				this.BindingManager.AddBinding(s => s.CaptionRow1, v => text.Text = v);
				return view;
			}
			else
			{
				var view = this.OnCreateViewOverride(inflater, container, savedInstanceState);
				if (this is TileFragment && Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) // adds a drop-shadow to every TileFragment
					view.Elevation = 1f * Activity.Resources.DisplayMetrics.Density;

				return view;
			}
		}

		public virtual TAndroid OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();

			// Replaces the handler created in OnCreate with one built from the Activity the
			// fragment has when it starts.
			this.Controller.ActionHandler = new FragmentActionHandler(this, this.Activity);
		}

		public override void OnResume()
		{
			base.OnResume();

			this.Controller.OnShow();
		}

		public override void OnPause()
		{
			base.OnPause();

			this.Controller.OnHide();
		}
		
		public override void OnBackPressed()
		{
			// Once an exception has been shown, the controller is bypassed and MFragment's default
			// runs, which finishes the fragment or the Activity.
			if (this.HasException)
			{
				base.OnBackPressed();
				return;
			}

			this.Controller.GoBackCommand.Execute();
		}

		#endregion
	}
}

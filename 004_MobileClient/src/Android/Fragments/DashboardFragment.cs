/*
 * Lays out a grid dashboard and fills it with child fragments. Reload splits the display into
 * columns and rows taken from the controller, adds one padded FrameLayout per container field at
 * its grid cell, and records each container's view id under its field name. CreateDashboardViews
 * then builds a target controller for each dashboard view field, maps it to a fragment, and shows
 * that fragment inside the container named by DashContainer, or by its own FieldName when
 * DashContainer is null. Both steps share containerIds, so Reload must run first; the pair runs on
 * view creation and again after every configuration change.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Views;

using MobileClient.Android.Managers;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core.Controllers;
using Android.Widget;
using MobileClient.Core.Fields;
using Android.Content;
using System.Threading.Tasks;
using System;

namespace MobileClient.Android.Fragments
{
	public class DashboardFragment : MControllerFragment<DashboardController>
	{
		/// <summary>
		/// Grid host; each container is positioned only by its left and top margins inside it.
		/// </summary>
		private RelativeLayout relativeLayout;

		/// <summary>
		/// Container field name to generated view id; a later field with the same name overwrites
		/// the earlier entry.
		/// </summary>
		private Dictionary<string, int> containerIds = new Dictionary<string, int>();

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override global::Android.Views.View OnCreateViewOverride(global::Android.Views.LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.dashboard, null);

			relativeLayout = view.FindViewById<RelativeLayout>(Resource.Id.rlContainer);

			Reload();

			CreateDashboardViews();

			return view;
		}

		private void Reload()
		{
			relativeLayout.RemoveAllViews();

			// 4 * 0.625 = 2.5 density-independent pixels; at density 3.0 that is 7.5, truncated to
			// 7 pixels of padding.
			var margin = (int)(4.0f * 0.625f * Activity.Resources.DisplayMetrics.Density);

			// Cells divide the whole display, not the layout: a 1080-pixel-wide screen with 4
			// columns gives 270-pixel columns.
			var columnWidth = Resources.DisplayMetrics.WidthPixels / Controller.GetColumnCount();
			var rowHeight = Resources.DisplayMetrics.HeightPixels / Controller.RowsPerPage;

			var random = new Random();

			var containerFields = Controller.GetDashboardContainerFields2();


			foreach (var field in containerFields)
			{
				try
				{

					var viewId = 0;
					// View.GenerateViewId needs API level 17; older devices fall back to a random
					// id.
					if ((int)Build.VERSION.SdkInt >= 17)
					{
						viewId = global::Android.Views.View.GenerateViewId();
					}
					else
					{
						viewId = random.Next();
					}
					containerIds[field.FieldName] = viewId;

					var view = new FrameLayout(Activity);
					view.Id = viewId;
					view.SetPadding(margin, margin, margin, margin);
					view.SetClipChildren(false);
					view.SetClipToPadding(false);

					// Column and Row count from 1: column 2, row 1, width 2 with 270-pixel columns
					// gives left 270, top 0 and width 540.
					var left = (field.Column - 1) * columnWidth;
					var top = (field.Row - 1) * rowHeight;
					var width = field.Width * columnWidth;
					var height = field.Height * rowHeight;

					RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(width, height);
					layoutParams.SetMargins(left, top, 0, 0);

					relativeLayout.AddView(view, layoutParams);

				}
				catch (Exception)
				{

				}
			}

		}

		/// <summary>
		/// Exceptions are caught per field and passed to the error service, so one failing view
		/// does not stop the others.
		/// </summary>
		private async void CreateDashboardViews()
		{
			foreach (var field in Controller.GetDashboardViewFields())
			{
				try
				{
					var targetController = field.CreateTargetController();
					field.InitTargetController(targetController, null);

					// Throws KeyNotFoundException when Reload made no container with that name;
					// the catch reports it and continues.
					var containerId = containerIds[field.DashContainer ?? field.FieldName];

					var fragment = ActivityMapper.GetFragment(targetController);

					// Every target except a TileController gets the dashboard decorator flag in
					// its arguments.
					if (!(targetController is TileController))
					{
						fragment.Arguments.PutBoolean("adddashboarddecorator", true);
					}
					if (fragment is MFragment)
					{
						((MFragment)fragment).Show(containerId, FragmentManager);
					}
					// Returns control to the main thread between fragments before the next one is
					// built.
					await System.Threading.Tasks.Task.Yield();
				}
				catch (Exception exception)
				{
					Controller.AppManager.ErrorService.HandleException(exception, true);
				}
			}
		}

		public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			// Rebuilt because cell sizes come from display metrics, which change with orientation.
			Reload();
			CreateDashboardViews();
		}


	}
}

/*
 * Shows a transparent overlay with one button per group of a list controller's table. Tapping a
 * button scrolls a shared list view to that group and closes the overlay. The controller and list
 * view are fetched from DataCache using keys passed as intent extras. The buttons are rebuilt each
 * time the controller raises DataLoadedEvent, and the handler is removed in OnDestroy.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views;

using MobileClient.Android.Activities.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.ViewModels;
using MobileClient.Data.Observable;

namespace MobileClient.Android.Activities
{
	[Activity(Theme = "@style/Transparent")]
	public class JumpActivity : BaseActivity
	{
		ListController controller;
		ListView listView;
		ViewGroup contentContainer;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// A recreated instance closes at once, before it reads the cache or subscribes, so
			// controller stays null for OnDestroy.
			if (bundle != null)
			{
				Finish();
				return;
			}

			controller = DataCache.GetObject<ListController>(Intent.GetStringExtra("controller"));
			listView = DataCache.GetObject<ListView>(Intent.GetStringExtra("listview"));

			SetContentView(Resource.Layout.JumpView);
			contentContainer = FindViewById<ViewGroup>(Resource.Id.contentcontainer);

			controller.DataLoadedEvent += Controller_DataChanged;
			Refresh();
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Unsubscribing keeps the controller from holding this finished activity; a restored
			// instance never subscribed.
			if (controller != null)
			{
				controller.DataLoadedEvent -= Controller_DataChanged;
			}
		}
		void Controller_DataChanged(object sender, EventArgs e)
		{
			if (IsFinishing)
			{
				return;
			}
			Refresh();
		}
		private void Refresh()
		{
			try
			{
				contentContainer.RemoveAllViews();

				if (controller.Table == null || controller.Table.Groups == null)
				{
					return;
				}

				int chunkSize;
				int viewResource;

				// Dynamic puts four buttons in each row using JumpView_Item1, and Static puts one
				// in each row. Any other style returns with the container left empty.
				switch (controller.JumpListStyle)
				{
					case JumpListStyle.Dynamic:
						chunkSize = 4;
						viewResource = Resource.Layout.JumpView_Item1;
						break;
					case JumpListStyle.Static:
						chunkSize = 1;
						viewResource = Resource.Layout.JumpView_Item;
						break;
					default:
						return;
				}

				foreach (var chunk in controller.Table.Groups.GetChunks(chunkSize))
				{
					var linearLayout = new LinearLayout(this);
					linearLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					linearLayout.Orientation = Orientation.Horizontal;

					foreach (ObservableDataGroup thisGroup in chunk)
					{
						var layout = LayoutInflater.Inflate(viewResource, linearLayout, false);
						var button = layout.FindViewById<TextView>(Resource.Id.listheaderbtn);
						button.Text = thisGroup.Name;

						button.Click += (s, e) =>
						{
							try
							{
								if (controller.Table == null || controller.Table.Groups == null)
								{
									return;
								}

								// The target position is the group's Offset plus the number of
								// groups before it. For example, the third group with Offset 10
								// gives position 12.
								var pos = thisGroup.Offset + controller.Table.Groups.TakeWhile(item => item != thisGroup).Count();

								// Targets fewer than 40 rows from the first visible row scroll
								// smoothly. Farther targets jump with SetSelection.
								if (Math.Abs(pos - listView.FirstVisiblePosition) < 40)
								{
									listView.SmoothScrollToPositionFromTop(pos, 0);
								}
								else
								{
									listView.SetSelection(pos);
								}

								Finish();
							}
							catch (Exception ex)
							{
								controller.AppManager.ErrorService.ShowException(ex);
							}
						};
						linearLayout.AddView(layout);
					}

					// A short last row is padded with invisible items so its buttons keep the
					// width of full rows. For example, 10 groups in chunks of 4 leave 2 in the
					// last chunk, so 2 invisible items are added.
					for (var i = 0; i < chunkSize - chunk.Count(); i++)
					{
						var layout = LayoutInflater.Inflate(viewResource, linearLayout, false);
						layout.Visibility = ViewStates.Invisible;
						linearLayout.AddView(layout);
					}

					contentContainer.AddView(linearLayout);
				}
			}
			catch (Exception ex)
			{
				controller.AppManager.ErrorService.ShowException(ex);
			}
		}
	}
}

/*
 * Shows the controller's applications in a list and turns taps, long-press menu choices and an
 * overlay "add new" button into controller commands. OnCreateViewOverride builds the view and
 * hooks the list's item clicks and the controller's ApplicationDeleted event, which OnDestroyView
 * unhooks. The adapter is rebuilt from a fresh snapshot of Controller.Applications on each resume
 * and after each deletion. List positions are mapped back to applications by index into that same
 * sequence.
 */
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Activities;
using MobileClient.Android.Activities.Primitives;
using MobileClient.Android.Adapters;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Resources;

namespace MobileClient.Android.Fragments
{
	public class ApplicationListFragment : Primitives.MControllerFragment<ApplicationListController>
	{
		ListView listView;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_appmenu, container, false);
			listView = view.FindViewById<ListView>(Resource.Id.lvAppMenu);
			RegisterForContextMenu(listView);

			listView.ItemClick += ListView_ItemClick;
			// Subscribed here and removed in OnDestroyView, so each created view adds one handler
			// and drops it when the view goes.
			Controller.ApplicationDeleted += Controller_ApplicationDeleted;
			return view;
		}

		public override void OnDestroyView()
		{
			Controller.ApplicationDeleted -= Controller_ApplicationDeleted;
			base.OnDestroyView();
		}

		#region Overlay buttons
		public override void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
		{
			View view = inflater.Inflate(Resource.Layout.menu_button, container, false);
			ImageView ivIcon = view.FindViewById<ImageView>(Resource.Id.ivItemIcon);
			TextView tvDescription = view.FindViewById<TextView>(Resource.Id.tvItemDescription);

			ivIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE772"));
			tvDescription.Text = CoreResources.addnew;

			view.SetBackgroundResource(Resource.Drawable.overlay_button_pressed);

			// The handler casts Activity to MainActivity, so the button works only while the
			// fragment is hosted there; any other host throws InvalidCastException after the
			// command has already run.
			view.Click += delegate
			{
				Controller.AddApplicationCommand.ExecuteIfPossible();
				((MainActivity)Activity).HideOverlayMenu();
			};

			container.AddView(view);

			base.OnCreateOverlayButtons(inflater, container);
		}
		#endregion

		public override void OnResume()
		{
			base.OnResume();
			ReloadView();
		}

		void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// ElementAtOrDefault yields null for a position past the end of the sequence, and
			// StartApplication ignores null.
			var app = Controller.Applications.ElementAtOrDefault(e.Position);
			if (app != null)
				StartApplication(app);
		}

		void Controller_ApplicationDeleted(object sender, System.EventArgs e)
		{
			ReloadView();
		}

		void ReloadView()
		{
			// ToArray takes a snapshot, so the list does not follow later changes to
			// Controller.Applications until the next resume or deletion replaces the adapter.
			listView.Adapter = new ApplicationListAdapter(Controller.Applications.ToArray(), Activity);
		}

		void StartApplication(MCApplication app)
		{
			if (app == null)
				return;

			// Failures from either path are shown through the error service instead of escaping
			// the click handler.
			try
			{
				// Auto-login applications start straight through the controller. The rest open
				// LoginActivity, which receives a DataCache key under the "appid" extra instead of
				// the application object.
				if (app.AutoLogin)
				{
					Controller.StartApplicationCommand.Execute(app);
				}
				else
				{
					var intent = new global::Android.Content.Intent(Activity, typeof(LoginActivity));
					intent.PutExtra("appid", DataCache.InsertObject(app));
					StartActivity(intent);
				}
			}
			catch (System.Exception ex)
			{
				ServiceLocator.ErrorService.ShowException(ex);
			}
		}

		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			// Each entry's handler is stored in MenuActions under its menu item. When chosen, it
			// reads the long-pressed position from item.MenuInfo and maps it to an application the
			// same way a tap does, so a stale position passes null to the command.
			MenuActions[menu.Add(CoreResources.edit)] = delegate (IMenuItem item)
			{
				Controller.EditApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
			};

			MenuActions[menu.Add(CoreResources.delete)] = delegate (IMenuItem item)
			{
				Controller.DeleteApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
			};

			MenuActions[menu.Add(CoreResources.resetapp)] = delegate (IMenuItem item)
			{
				Controller.ResetApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
			};

			MenuActions[menu.Add(CoreResources.ResetConfig)] = delegate (IMenuItem item)
			{
				Controller.ResetConfigurationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
			};

			// The index-rebuild entry is offered only when the default user type is Administrator.
			if (MobileClient.Core.ApplicationManager.DefaultUserType == UserTypes.Administrator)
				MenuActions[menu.Add("Recreate indices")] = delegate (IMenuItem item)
				{
					Controller.RecreateIndicesCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
				};

			base.OnCreateContextMenu(menu, v, menuInfo);
		}
	}
}

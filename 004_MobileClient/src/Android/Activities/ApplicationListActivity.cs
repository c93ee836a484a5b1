/*
 * Lists the configured applications and lets the user open, edit, delete, reset or add one. The
 * adapter is rebuilt from a snapshot of Controller.Applications on every resume and whenever the
 * controller reports a deletion. List positions therefore index that same collection, which the
 * tap and context-menu handlers read again through ElementAtOrDefault. A tap either starts the
 * application through the controller or, without auto-login, hands it to the login screen through
 * DataCache. The menu button fills an overlay with a single add entry, and Back closes that
 * overlay before leaving the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Activities.Primitives;
using MobileClient.Android.Adapters;
using MobileClient.Android.Managers;
using MobileClient.Core.Controllers;
using MobileClient.Core.Model;
using MobileClient.Core.Resources;
using MobileClient.Core;
using MobileClient.Core.Services.Mvvm;
using MobileClient.Data;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace MobileClient.Android.Activities
{
    [Activity]
    public class ApplicationListActivity : ControllerActivity<ApplicationListController>
    {
        private Toolbar toolbar;
        private ScrollView menuOverlay;
        private LinearLayout menuOverlayContainer;
        ListView listView;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            SetContentView (Resource.Layout.ApplicationListActivity);

            toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            menuOverlay = FindViewById<ScrollView>(Resource.Id.menuOverlay);
            menuOverlayContainer = FindViewById<LinearLayout>(Resource.Id.menuOverlayContainer);
            listView = FindViewById<ListView>(Resource.Id.listView);

            SetSupportActionBar(toolbar);

            ImageButton menuButton = FindViewById<ImageButton>(Resource.Id.btnMenu);
            // The glyph size is scaled by screen density, so on a density-2 screen the size is 30
            // × 2 = 60 px.
            menuButton.SetImageDrawable(new IconDrawable2(this, "\uE605") { TextSize = 30f * Resources.DisplayMetrics.Density });
            menuButton.Click += MenuButtonClick;

            // Registering makes a long press on a row raise OnCreateContextMenu, with that row's
            // position in the menu info.
            RegisterForContextMenu(listView);
            listView.ItemClick += ListView_ItemClick;

            // This is paired with the unsubscribe in OnDestroy, so a destroyed activity is not
            // reloaded by the controller's event.
            Controller.ApplicationDeleted += Controller_ApplicationDeleted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Controller.ApplicationDeleted -= Controller_ApplicationDeleted;
        }

        private void Controller_ApplicationDeleted(object sender, EventArgs e)
        {
            ReloadView();
        }

	    /// <summary>
	    /// The override is left empty so a title bar tap does not run the base back navigation on
	    /// this screen.
	    /// </summary>
	    protected override void TitleBarClick()
	    {
	    }

        /// <summary>
        /// The override is empty so a long press does not finish this activity to return to the
        /// main screen.
        /// </summary>
        protected override void TitleBarLongClick()
        {
        }

	    protected override void OnResume()
	    {
	        base.OnResume();
            // Reloading on every resume picks up changes made to Controller.Applications while
            // another activity was in front.
            ReloadView();
        }

        private void ReloadView()
        {
            // ToArray takes a snapshot, so the adapter does not see later changes until the next
            // reload.
            listView.Adapter = new ApplicationListAdapter(Controller.Applications.ToArray(), this);
        }

        private void MenuButtonClick(object s, EventArgs e)
        {
            // Clearing first keeps repeated clicks from stacking duplicate entries in the overlay.
            menuOverlayContainer.RemoveAllViews();
            View view = LayoutInflater.Inflate(Resource.Layout.ImageActionMenuItem, menuOverlayContainer, false);

            ImageView icon = view.FindViewById<ImageView>(Resource.Id.icon);
            TextView text = view.FindViewById<TextView>(Resource.Id.text);

            icon.SetImageDrawable(new IconDrawable2(this, "\uE772"));
            text.Text = CoreResources.addnew;
            view.SetBackgroundResource(Resource.Drawable.ListItemSelector);
            // Running the add command also hides the overlay, so it does not stay over the list.
            view.Click += delegate
            {
                Controller.AddApplicationCommand.ExecuteIfPossible();
                menuOverlay.Visibility = ViewStates.Gone;
            };

            menuOverlayContainer.AddView(view);
            menuOverlay.Visibility = ViewStates.Visible;
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // ElementAtOrDefault yields null for a position outside the collection, so such a
            // click is ignored.
            MCApplication app = Controller.Applications.ElementAtOrDefault(e.Position);
            if (app != null)
            {
                StartApplication(app);
            }
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // Each action is stored against its menu item and reads the long-pressed row's
            // position from the item's menu info only when chosen.
            // BaseActivity.OnContextItemSelected then dispatches the choice through MenuActions.
            MenuActions[menu.Add(CoreResources.edit)] = item => Controller.EditApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
            MenuActions[menu.Add(CoreResources.delete)] = item => Controller.DeleteApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo) item.MenuInfo).Position));
            MenuActions[menu.Add(CoreResources.resetapp)] = item => Controller.ResetApplicationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
            MenuActions[menu.Add(CoreResources.ResetConfig)] = item => Controller.ResetConfigurationCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));

            // The index rebuild entry appears only when the default user type is Administrator.
            if (ApplicationManager.DefaultUserType == UserTypes.Administrator)
            {
                MenuActions[menu.Add("Recreate indices")] = item => Controller.RecreateIndicesCommand.ExecuteIfPossible(Controller.Applications.ElementAtOrDefault(((AdapterView.AdapterContextMenuInfo)item.MenuInfo).Position));
            }

            base.OnCreateContextMenu(menu, v, menuInfo);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override void OnBackPressed()
        {
            // Back first closes an open overlay and consumes the press. Only when the overlay is
            // already gone does the inherited handling run, which executes the controller's
            // go-back command.
            if (menuOverlay.Visibility != ViewStates.Gone)
            {
                menuOverlay.Visibility = ViewStates.Gone;
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Starts application - checks for AutoLogin, calls Layout activity.
        /// </summary>
        /// <param name="app"></param>
        private void StartApplication(MCApplication app)
        {
            if (app == null)
                return;

            try
            {
                // if Auto-login is set to true - cal application instantly
                if (app.AutoLogin)
                {
                    Controller.StartApplicationCommand.Execute(app);
                }
                else
                {
                    // otherwise - ask user for credentials
                    var intent = new Intent(this, typeof (LoginActivity));
                    // The application is stored in DataCache, and only the returned key travels in
                    // the intent under "appid" for the login screen to look it up.
                    intent.PutExtra("appid", DataCache.InsertObject(app));
                    StartActivity(intent);
                }
            }
            catch (Exception ex)
            {
                // Failures from either branch are shown to the user instead of propagating out of
                // the click handler.
                ServiceLocator.ErrorService.ShowException(ex);
            }
        }
    }
}

/*
 * Hosts the Android screens of the mobile client. MainActivity shows controller-backed fragments
 * in a content frame, with a toolbar, a drawer of sub views followed by a logout row, and an
 * overlay menu filled by the current fragment. The fragment back stack drives its state: each
 * change records the top fragment, rebinds the title to that fragment's controller and toggles the
 * back arrow. Back presses close the overlay, then the drawer, then pop a fragment whose
 * controller allows closing. SetMainController fills the drawer and menu item. The other
 * activities cover settings, task progress, search while typing and login against stored
 * credentials.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Widget;
using OsBundle = Android.OS.Bundle;
using Android.Support.V7.App;
using MobileClient.Android.Activities.Primitives;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Model;
using Resco.Controls.AdvancedList;
using MvvmBase.DataBinding;
using MobileClient.Android.Managers;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Support.V7.Widget;
using Icon = Android.Graphics.Drawables.Icon;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MobileClient.Android.Activities
{
    /// <summary>
    /// Orientation and screen size changes are handled without recreating the activity, so the
    /// fragment stack, fields and bindings survive rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : BaseActivity
    {
		/// <summary>
		/// Frame that holds the fragments; it has the same id that ShowFragment passes to
		/// MFragment.Show.
		/// </summary>
		public FrameLayout ContentFrame { get; private set; }

		bool hideOptionItems = false;

		/// <summary>
		/// Binds properties of whichever controller is its Source; the back stack handler swaps the
		/// Source as fragments change.
		/// </summary>
		BindingManager<Controller> bindingManager = new BindingManager<Controller>();

        /// <summary>
        /// Null until SetMainController runs, which leaves the drawer without an adapter and the
        /// menu without the drawer item.
        /// </summary>
        MainController mainController;

		DrawerLayout drawerLayout;
		global::Android.Support.V7.Widget.Toolbar toolbar;
		ListView drawer;

        ScrollView menuOverlay;
        LinearLayout menuOverlayContainer;

		/// <summary>
		/// Fragment on top of the content frame, refreshed on each back stack change and read by
		/// the overflow button and back handling.
		/// </summary>
		global::Android.Support.V4.App.Fragment currentFragment;

        protected override void OnResume()
        {
            base.OnResume();
            // Starts App Center analytics and crash reporting each time the activity resumes.
            AppCenter.Start("APPCENTER_APP_SECRET",
                  typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// The whole setup sits in one try block, so a failure in any step leaves every later field
        /// unset and the handlers unattached; the error is shown.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);          

            SetContentView(Resource.Layout.MainActivity);

            try
            {
				drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
				toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
				drawer = FindViewById<ListView>(Resource.Id.drawer);

                menuOverlay = FindViewById<ScrollView>(Resource.Id.menu_overlay);
                menuOverlayContainer = FindViewById<LinearLayout>(Resource.Id.menu_overlay_container);
                
				SetSupportActionBar(toolbar);

                ImageButton overflowButton = FindViewById<ImageButton>(Resource.Id.overflow_button);
                // The glyph's text size is 30 times the display density, e.g. 90 at density 3.0.
                overflowButton.SetImageDrawable(new IconDrawable2(this, "\ue799")
                {
                    TextSize = Resources.DisplayMetrics.Density * 30
                });
                overflowButton.Click += (s, e) =>
				{
					// The overlay is rebuilt on each click: old buttons are dropped and only an
					// MFragment on top may add new ones, so any other fragment leaves the
					// container empty and ShowOverlayMenu then does nothing.
					menuOverlayContainer.RemoveAllViews();
					if (currentFragment is MFragment)
					{
						((MFragment)currentFragment).OnCreateOverlayButtons(LayoutInflater, menuOverlayContainer);
					}
					ShowOverlayMenu();
				};

				ContentFrame = FindViewById<FrameLayout>(Resource.Id.content_frame);

				drawer.ItemClick += (s, e) => 
                {
                    // The drawer adapter shows one row per sub view plus a final logout row, so a
                    // position at or past the sub view count opens the application list.
                    if (e.Position < mainController.SubViews.Count)
                    {
                        mainController.SubViewSelectedCommand.ExecuteIfPossible(mainController.SubViews.ElementAtOrDefault(e.Position));
                    }
                    else
                    {
						mainController.ShowApplicationListCommand.ExecuteIfPossible();
                    }
					drawerLayout.CloseDrawer(drawer);
                };

                SupportFragmentManager.BackStackChanged += (s, e) =>
				{
					// After a push or a pop, the fragment found in the content frame is the one
					// now on top.
					var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.content_frame);
					currentFragment = fragment;
					if (fragment is MControllerFragment)
					{
						var controller = ((MControllerFragment)fragment).GetController();
						// Rebinding makes the title follow CaptionRow1 of the controller behind
						// the visible fragment; other fragments leave the previous source bound.
						bindingManager.Source = controller;
					}

                    // The first entry is the root screen, so the back arrow appears only while
                    // there is something to pop; tapping it arrives in OnOptionsItemSelected as
                    // the Home item.
                    if (SupportFragmentManager.BackStackEntryCount > 1)
                    {
                        toolbar.NavigationIcon = new IconDrawable2(this, "\ue765");
                    }
                    else
                    {
                        toolbar.NavigationIcon = null;
                    }
                };

                bindingManager.AddBinding(s => s.CaptionRow1, v => Title = v);

                // The application manager is initialized once per process, while Start runs on
                // every creation of this activity.
                if (!ApplicationManager.IsInitialized)
                {
                    ApplicationManager.Init(new AndroidPlatformFactory(), new Managers.GlobalActionHandler(this));
                }
                ApplicationManager.Start(new Managers.GlobalActionHandler(this));
            }
            catch (Exception ex)
            {
                ApplicationManager.Current.ErrorService.ShowException(ex);
            }
        }

        /// <summary>
        /// Returns a gray copy of a bitmap drawable by drawing it through a zero-saturation color
        /// filter onto a new ARGB_8888 bitmap of the same size; any other drawable is returned
        /// unchanged.
        /// </summary>
        public Drawable ToGrayscale(Drawable drawable)
        {
            if (!(drawable is BitmapDrawable))
            {
                return drawable;
            }

            Bitmap bitmap = ((BitmapDrawable)drawable).Bitmap;
            Bitmap grayscale = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(grayscale);

            Paint paint = new Paint();
            ColorMatrix colorMatrix = new ColorMatrix();
            colorMatrix.SetSaturation(0f);
            paint.SetColorFilter(new ColorMatrixColorFilter(colorMatrix));

            canvas.DrawBitmap(bitmap, 0, 0, paint);
            return new BitmapDrawable(grayscale);
        }

        /// <summary>
        /// Reports the search request as handled without launching the platform search UI.
        /// </summary>
        public override bool OnSearchRequested()
        {
            return true;
        }

        /// <summary>
        /// Returning true lets the menu show; its items are added in OnPrepareOptionsMenu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Back steps are tried in order, and each returns after acting: hide the overlay menu,
        /// close the drawer, pop a fragment, and only at the root fall back to the default
        /// behavior, which leaves the activity.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (menuOverlay.Visibility != ViewStates.Gone)
            {
                menuOverlay.Visibility = ViewStates.Gone;
                return;
            }

			if (drawerLayout.IsDrawerOpen(drawer))
            {
				drawerLayout.CloseDrawer(drawer);
                return;
            }

            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                if (currentFragment is MControllerFragment)
                {
                    // The pop waits for the controller's answer, so this async void method returns
                    // to its caller before the pop happens, and a refusal leaves the screen as it
                    // is.
                    bool canClose = await ((MControllerFragment)currentFragment).GetController().CanCloseAsync();
                    if (!canClose) return;
                }

                SupportFragmentManager.PopBackStack();
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Runs each time the menu is rebuilt; SetMainController invalidates the menu so the drawer
        /// item appears or disappears with the controller.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            if (mainController != null)
            {
                var item = menu.Add("Menu");
                item.SetIcon(new IconDrawable(this, "\ue756"));
                item.SetShowAsAction(ShowAsAction.Always);
                // MenuActions maps this item to opening the drawer.
                MenuActions[item] = item1 => 
                {
					drawerLayout.OpenDrawer(drawer);
                };
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Home id belongs to the toolbar navigation icon, the back arrow on deeper
            // screens, so it goes through the same back logic.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public void SetMainController(MainController controller)
        {
            mainController = controller;

            if (mainController != null)
            {
				// The controller gets an action handler bound to this activity, and the drawer is
				// rebuilt from a snapshot of its current sub views.
				mainController.ActionHandler = new Managers.AndroidActionHandler(this);
				drawer.Adapter = new OverviewAdapter(this, controller.AppManager, controller.SubViews.ToArray());

				// The first sub view is selected at once; with no sub views FirstOrDefault passes
				// null to the command.
				mainController.SubViewSelectedCommand.ExecuteIfPossible(mainController.SubViews.FirstOrDefault());
            }
            else
            {
				drawer.Adapter = null;
            }

            // Forces OnPrepareOptionsMenu to run again so the drawer menu item matches the new
            // controller.
            this.InvalidateOptionsMenu();
        }

        public void ShowFragment(Controller controller, global::Android.Support.V4.App.Fragment fragment)
        {
            // Only MFragment instances are shown; the resulting back stack change then updates
            // currentFragment, the binding and the arrow.
            if (fragment is MFragment)
            {
                ((MFragment)fragment).Show(Resource.Id.content_frame, SupportFragmentManager, true, true);
            }
        }

        public void ShowOverlayMenu()
        {
            // The overlay opens only when the current fragment added at least one button.
            if (menuOverlayContainer.ChildCount > 0)
            {
                menuOverlay.Visibility = ViewStates.Visible;
            }
        }

        public void HideOverlayMenu()
        {
            menuOverlay.Visibility = ViewStates.Gone;
        }

        public void GoBack()
        {
            // Unlike a back press, this pops without asking the controller, and finishes the
            // activity when only the root entry is left.
            if (SupportFragmentManager.BackStackEntryCount > 1)
            {
                SupportFragmentManager.PopBackStack();
            }
            else
            {
                Finish();
            }
        }
	}

    /// <summary>
    /// Shows a SettingsFragment filling the activity content; the controller reaches the fragment
    /// by being stored in DataCache, with the returned id passed under the key "controllerid".
    /// </summary>
    [Activity]
    public class SettingsActivity2 : ControllerActivity<SettingsController>
    {
        protected override void OnCreate(OsBundle bundle)
        {
            base.OnCreate(bundle);

            using (var tr = FragmentManager.BeginTransaction())
            {
                OsBundle args = new OsBundle();
                args.PutString("controllerid", DataCache.InsertObject(Controller));
                tr.Add(global::Android.Resource.Id.Content, new Fragments.SettingsFragment() { Arguments = args });
                tr.Commit();
            }
        }
    }

    /// <summary>
    /// Shows the progress of a running task; NoHistory drops the activity from the task stack once
    /// the user leaves it.
    /// </summary>
    [Activity(NoHistory = true)]
    public class TaskActivity : ControllerActivity<TaskController>
    {
        global::Android.Support.V7.Widget.Toolbar toolbar;
        ProgressBar progressBar;
        TextView progressText;

        protected override void OnCreate(OsBundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.TaskActivity);

            toolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            TitleRow1 = MobileClient.Core.Resources.CoreResources.synchronization;

            progressBar = FindViewById<ProgressBar>(Resource.Id.progress);
            // The bar runs from 0 to 100, so Refresh scales the task's fractional Progress by 100.
            progressBar.Max = 100;
            progressBar.Progress = 0;

            progressText = FindViewById<TextView>(Resource.Id.progress_text);

            // Whenever the controller raises a change, the handler is attached to its current
            // TaskResult, so a result assigned after creation is followed too.
            Controller.PropertyChanged += (s, e) =>
            {
                if (Controller.TaskResult is System.ComponentModel.INotifyPropertyChanged)
                {
                    ((System.ComponentModel.INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskActivity_PropertyChanged;
                }
            };

            // Covers a TaskResult that already exists before any controller change.
            if (Controller.TaskResult is System.ComponentModel.INotifyPropertyChanged)
            {
                ((System.ComponentModel.INotifyPropertyChanged)Controller.TaskResult).PropertyChanged += TaskActivity_PropertyChanged;
            }

            Refresh();
        }

        protected override void OnDestroy()
        {
            // Detaches only from the TaskResult that is current at destruction.
            if (Controller.TaskResult is System.ComponentModel.INotifyPropertyChanged)
            {
                ((System.ComponentModel.INotifyPropertyChanged)Controller.TaskResult).PropertyChanged -= TaskActivity_PropertyChanged;
            }

            base.OnDestroy();
        }

        void TaskActivity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (IsFinishing)
            {
                return;
            }
            Refresh();
        }

        void Refresh()
        {
            // Views are updated on the main thread; IsFinishing is checked again because the
            // activity may finish before the queued action runs.
            ApplicationManager.OSManager.RunOnMainThread(() =>
            {
                if (IsFinishing)
                {
                    return;
                }
                if (Controller.TaskResult != null)
                {
                    // The scaled value is truncated, e.g. 0.456 gives 45.
                    progressBar.Progress = ((int)(Controller.TaskResult.Progress * 100.0));
                    progressText.Text = Controller.TaskResult.StatusText;
                }
            });
        }

        /// <summary>
        /// Back presses only refresh the display, so the back key does not leave this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            Refresh();
        }

        /// <summary>
        /// Empty override turns off the base long-click action on the title bar.
        /// </summary>
        protected override void TitleBarLongClick()
        {
        }
    }

    /// <summary>
    /// Searches as the user types: key events restart a one-shot timer, and when it fires the
    /// result list is replaced.
    /// </summary>
    [Activity]
    public class SuperSearchActivity : ControllerActivity<SuperSearchController>, View.IOnKeyListener
    {
        System.Timers.Timer timer;

        EditText searchInput;
        ListView searchResults;

        protected override void OnCreate(OsBundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SuperSearchActivity);

            TitleRow1 = MobileClient.Core.Resources.CoreResources.supersearch;

            searchInput = FindViewById<EditText>(Resource.Id.search_input);
            searchResults = FindViewById<ListView>(Resource.Id.search_results);

            searchInput.SetOnKeyListener(this);
            searchResults.ItemClick += (s, e) => Controller.RowSelectedCommand.ExecuteIfPossible(((SuperSearch.SuperSearchAdapter)searchResults.Adapter).GetObject(e.Position));

            searchInput.SetSingleLine(true);
            searchInput.Hint = MobileClient.Core.Resources.CoreResources.entersearch;
        }

        /// <summary>
        /// A new one-shot 1 ms timer is made on each start; with AutoReset false it fires once per
        /// Start.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            timer = new System.Timers.Timer(1);
            timer.AutoReset = false;
            timer.Elapsed += timer_Elapsed;
        }

        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            // From three characters on, each key event restarts the timer; shorter input leaves
            // the old results in place. Returning false lets the EditText still handle the key.
            if (searchInput.Text.Count() >= 3)
            {
                timer.Stop();
                timer.Start();
            }

            return false;
        }

        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread pool thread, so the search and the new adapter are posted
            // to the main thread, using the input text at that moment.
            timer.Stop();
            ApplicationManager.OSManager.RunOnMainThread(() =>
            {
                searchResults.Adapter = new SuperSearch.SuperSearchAdapter(this, Controller.Search(searchInput.Text));
            });
        }
    }

    /// <summary>
    /// Checks credentials for a stored application before starting it; the application is looked up
    /// in DataCache by the "appid" intent extra, and a missing extra throws.
    /// </summary>
    [Activity(Label = "Login")]
    public class LoginActivity : Activity
    {
        EditText userNameBox;
        EditText passwordBox;
        ToggleButton autologinToogle;

        MCApplication currentApplication;
        protected override void OnCreate(OsBundle bundle)
        {
            base.OnCreate(bundle);

            AndroidSystemManager.CurrentActivity = this;
            SetContentView(Resource.Layout.LoginView);

            string appid = Intent.GetStringExtra("appid");
            if (appid == null) throw new ArgumentNullException("Login without app");

            currentApplication = DataCache.GetObject<MCApplication>(appid);

            userNameBox = FindViewById<EditText>(Resource.Id.username);
            passwordBox = FindViewById<EditText>(Resource.Id.password);

            // Without a key listener the user name cannot be typed over; it is filled from the
            // application.
            userNameBox.KeyListener = null;
            userNameBox.Text = currentApplication.Username;
            FindViewById<Button>(Resource.Id.login_btn).Click += loginButton_Click;

            autologinToogle = FindViewById<ToggleButton>(Resource.Id.autologin);
            autologinToogle.Checked = currentApplication.AutoLogin;
            // Toggle changes are written straight onto the application.
            autologinToogle.CheckedChange += autologinToogle_CheckedChange;
        }

        void autologinToogle_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            currentApplication.AutoLogin = autologinToogle.Checked;
        }

        void loginButton_Click(object sender, EventArgs e)
        {
            // The user name matches case-insensitively and the password exactly; on a mismatch a
            // dialog opens and this screen stays.
            if (!string.Equals(userNameBox.Text, currentApplication.Username, StringComparison.OrdinalIgnoreCase) || !string.Equals(passwordBox.Text, currentApplication.Password, StringComparison.Ordinal))
            {
                var dialog = new global::Android.App.AlertDialog.Builder(this).Create();
                dialog.SetMessage(Core.Resources.CoreResources.passwordorusernamewrong);
                dialog.Show();
            }
            else
            {
                // On success the application is started through the application list and this
                // screen closes.
                ApplicationManager.ApplicationList.StartApplicationCommand.Execute(currentApplication);
                Finish();
            }
        }
    }

    /// <summary>
    /// Activity typed on the base Controller that sets no layout and only runs the base setup.
    /// </summary>
    [Activity]
    public class MDummyActivity : ControllerActivity<Core.Controllers.Abstract.Controller>
    {
        protected override void OnCreate(OsBundle bundle)
        {
            base.OnCreate(bundle);
        }
    }
}

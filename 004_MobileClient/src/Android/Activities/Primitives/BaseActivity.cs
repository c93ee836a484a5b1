/*
 * Common base for the app's activities. It dispatches option and context menu choices through a
 * shared MenuActions table, keeps a title icon and two title rows, records the focused activity in
 * AndroidSystemManager, and implements title-bar navigation. Two static flags span activity
 * instances: one marks that a non-splash activity has been created, and the other makes each
 * resumed activity finish until MainActivity is reached.
 */
using System;
using Android.App;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Managers;
using MobileClient.Core.Resources;

namespace MobileClient.Android.Activities.Primitives
{
    [Activity]
    public abstract class BaseActivity : ActionBarActivity
    {
        private static bool firstActivityCreated = false;

        private ImageView titleIconView;
        private TextView titleRow1View;
        private TextView titleRow2View;

        private Drawable titleIcon;
        private string titleRow1;
        private string titleRow2;

        /// <summary>
        /// The title setters skip unchanged values and store the value even when no title view is
        /// bound. They hide a bound view when the value is null.
        /// </summary>
        public Drawable TitleIcon
        {
            get { return titleIcon; }
            set
            {
                if (titleIcon == value)
                    return;

                titleIcon = value;
                if (titleIconView != null)
                {
                    titleIconView.SetImageDrawable(value);
                    titleIconView.Visibility = (value != null) ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public string TitleRow1
        {
            get { return titleRow1; }
            set
            {
                if (titleRow1 == value)
                    return;

                titleRow1 = value;
                if (titleRow1View != null)
                {
                    titleRow1View.Text = value;
                    titleRow1View.Visibility = (value != null) ? ViewStates.Visible : ViewStates.Gone;
                }

                // Row 1 also becomes the activity's own Title.
                Title = value;
            }
        }

        public string TitleRow2
        {
            get { return titleRow2; }
            set
            {
                if (titleRow2 == value)
                    return;

                titleRow2 = value;
                if (titleRow2View != null)
                {
                    titleRow2View.Text = value;
                    titleRow2View.Visibility = (value != null) ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }

        public MenuActions MenuActions { get; private set; }

        public BaseActivity()
            : base()
        {
            // Subclasses register handlers here. Both item-selected overrides below consume an
            // item whenever MenuActions reports that it handled it.
            MenuActions = new MenuActions();
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (MenuActions.Invoke(item)) {
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

        public override bool OnContextItemSelected(IMenuItem item)
        {
            if (MenuActions.Invoke(item))
            {
                return true;
            }

            return base.OnContextItemSelected(item);
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                // Focus, not creation, decides the current activity, so it follows whichever
                // activity returns to the front.
                AndroidSystemManager.CurrentActivity = this;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // On API 21 and up, this flag lets the window draw its own status and navigation
                // bar backgrounds.
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }

            // This keeps running until a non-splash activity sets the static flag, so the splash
            // screen does not count as the first activity.
            if (!firstActivityCreated)
            {
                OnCreateFirstActivity();
            }
        }

		protected virtual void TitleBarClick()
		{
            OnBackPressed();
		}

        private static bool goToMainActivity = false;

        protected virtual void TitleBarLongClick()
        {
            if (this is MainActivity)
                return;

            // The static flag outlives this activity. Every activity resumed after this one
            // finishes itself in OnResume, unwinding the stack until MainActivity clears the flag.
            goToMainActivity = true;
			Finish();
        }

        protected override void OnResume()
        {
            // MainActivity clears the flag before the check below, so it stays open and stops the
            // unwinding.
            if (this is MainActivity)
                goToMainActivity = false;

            base.OnResume();

            if (goToMainActivity)
                Finish();
        }

        [Obsolete]
        public Button filterButton { get; private set; }

        protected virtual void OnCreateFirstActivity()
        {
            if (this is SplashActivity)
                return;

            firstActivityCreated = true;
        }
    }
}

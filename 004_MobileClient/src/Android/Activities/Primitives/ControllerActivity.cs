/*
 * An activity bound to a controller that is looked up in DataCache by the "controllerid" intent
 * extra. It sets the window background from the controller's application resources, mirrors the
 * controller's caption and icon in the title, and routes Back to the controller. The controller's
 * ActionHandler is pointed at this activity on create and on every start, except in
 * FragmentControllerActivity. The PropertyChanged subscription made in OnCreate is removed in
 * OnDestroy.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using MobileClient.Android.Managers;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Exceptions;
using MobileClient.Core.Resources;
using MobileClient.Core.Services.Mvvm;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Primitives
{
    public class ControllerActivity<T> : BaseActivity where T : Controller
    {
        public T Controller { get; private set; }

		public virtual bool HasCustomBackground
        {
            get { return true; }
        }
	
        protected override void OnCreate(Bundle bundle)
		{
            try
            {
                string handle = Intent.GetStringExtra("controllerid");
                // Without the extra, Controller stays null, and the background and property
                // subscription below are skipped.
                if (handle != null)
                {
                    var controller = DataCache.GetObject<T>(handle);
                    // A key that resolves to nothing (the cache is gone once Android recreates
                    // the process) is thrown, reported by the catch below, and the activity closes.
                    if (controller == null)
                        throw new DeveloperException("Controller is null.");

                    Controller = controller;

                    // for FragmentControllerActivity, actionHandler must be set individually for each controller
                    if (!(this is FragmentControllerActivity))
                    {
                        Controller.ActionHandler = new AndroidActionHandler(this);
                    }
                }
            }
            catch (Exception ex)
            {
                // After reporting the failure the activity finishes, but base.OnCreate below still
                // runs because Android requires it of every OnCreate.
                ServiceLocator.ErrorService.HandleException(ex, true);
                Finish();
            }

		    base.OnCreate(bundle);

            if (HasCustomBackground)
            {
                if (Controller != null && Controller.AppManager != null)
                {
                    // background is assigned on controller activity, not on fragment controller activity
                    var drawable = Controller.AppManager.ResourceManager.GetBackgroundImage() as Drawable;
                    // When the application supplies no image, tablets get Background and other
                    // devices get BackgroundDarker.
                    if (drawable != null)
                    {
                        Window.SetBackgroundDrawable(drawable);
                    }
                    else if (AndroidApplication.IsTabletMode)
                    {
                        Window.SetBackgroundDrawableResource(Resource.Drawable.Background);
                    }
                    else
                    {
                        Window.SetBackgroundDrawableResource(Resource.Drawable.BackgroundDarker);
                    }
                }
            }

            if (Controller != null)
            {
                Controller.PropertyChanged += Controller_PropertyChanged;
            }

			RefreshTitle();
		}

        protected override void OnDestroy()
        {
            if (Controller != null)
            {
                Controller.PropertyChanged -= Controller_PropertyChanged;
            }

            base.OnDestroy();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // for FragmentControllerActivity, actionHandler must be set individually for each controller
            if (!(this is FragmentControllerActivity) && Controller != null)
            {
                // Reassigning on every start points the controller's actions back at this instance
                // whenever it becomes visible again.
                Controller.ActionHandler = new AndroidActionHandler(this);
            }
        }

	    public override void OnBackPressed()
	    {
	        // Back never reaches the platform default here; whether the activity closes depends on
	        // the controller's go-back command.
	        Controller.GoBackCommand.Execute();
	    }

        private void Controller_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes that arrive while the activity is finishing are ignored.
            if (IsFinishing)
                return;

            // Only the three title-related properties trigger a refresh.
            if (e.PropertyName == "CaptionRow1" || e.PropertyName == "CaptionRow2" || e.PropertyName == "Icon")
            {
                RefreshTitle();
            }
        }

        private void RefreshTitle()
		{
			// Errors while reading the controller are reported through the error service rather
			// than thrown out of OnCreate or the event handler.
			try
			{
                TitleIcon = Controller.Icon as Drawable;
                TitleRow1 = Controller.CaptionRow1;
                TitleRow2 = Controller.CaptionRow2;
			}
			catch(Exception ex)
			{
                ServiceLocator.ErrorService.HandleException(ex, true);
			}
		}

        protected override void TitleBarClick()
        {
			base.TitleBarClick();
        }

        protected override void TitleBarLongClick()
        {
            base.TitleBarLongClick();
        }
    }
}

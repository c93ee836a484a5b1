using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using MobileClient.Android.Managers;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using Fragment = Android.Support.V4.App.Fragment;

namespace MobileClient.Android.Activities.Primitives
{
    /// <summary>
    /// Hosts controller fragments: one master, plus a detail pane side by side on wide screens.
    /// </summary>
    [Activity]
    public class FragmentControllerActivity : ControllerActivity<Controller>
    {
        bool splitMode = false;

        Fragment masterFragment = null;
        Fragment detailFragment = null;

        bool isBackPressed = false;
        List<Fragment> backPressedList = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // determine whether to use split mode or not, based on screen width
            double width = ((double) Resources.DisplayMetrics.WidthPixels) / ((double) Resources.DisplayMetrics.Density);
            splitMode = (width >= 800) && (Controller is ListController) && !(Controller is SelectionListController);

            try
            {
                // hide unused fragment container, display only one fragment in MasterContainer
                if (splitMode)
                {
                    SetContentView(Resource.Layout.FragmentControllerActivitySplitMode);

                    Fragment fragment = ActivityMapper.GetFragment(Controller);
                    if (fragment.Arguments == null)
                        fragment.Arguments = new Bundle();
                    // The master fragment is told it runs in the narrow left pane.
                    fragment.Arguments.PutBoolean("smallview", true);

                    if (fragment is MFragment) 
                        ((MFragment)fragment).Show(Resource.Id.MasterContainer, SupportFragmentManager);

                    masterFragment = fragment;
                }
                else
                {
                    // show master fragment in MasterContainer by default
                    if (Controller is DetailController)
                    {
                        SetContentView(Resource.Layout.FragmentControllerActivityDefaultMasterDetail);
                    }
                    else
                    {
                        SetContentView(Resource.Layout.FragmentControllerActivityDefaultMaster);
                    }

                    Fragment fragment = ActivityMapper.GetFragment(Controller);
                    if (fragment is MFragment) 
                        ((MFragment)fragment).Show(Resource.Id.MasterContainer, SupportFragmentManager);

                    masterFragment = fragment;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // While set, FinishFragment only records fragments in backPressedList instead of
                // finishing them.
                isBackPressed = true;
                backPressedList = new List<Fragment>();

                // go back on detail
                if (detailFragment is MFragment && detailFragment != null && detailFragment.IsAdded)
                {
                    ((MFragment)detailFragment).OnBackPressed();

                    // If the detail handled back without finishing itself, the master is left
                    // untouched.
                    if (!backPressedList.Contains(detailFragment))
                        return;
                }

                // go back on master
                if (masterFragment is MFragment && masterFragment != null && masterFragment.IsAdded)
                {
                    ((MFragment)masterFragment).OnBackPressed();
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ErrorService.ShowException(ex);
            }
            finally
            {
                isBackPressed = false;

                // call FinishFragment for every fragment that called FinishFragment in backPressedList, 
                // but didn't back-stack new fragment
                if (backPressedList.Contains(masterFragment))
                {
                    // A master that asked to finish closes the whole activity; otherwise each
                    // recorded fragment is finished individually.
                    Finish();
                }
                else
                {
                    foreach (Fragment fragment in backPressedList)
                    {
                        FinishFragment(fragment);
                    }
                }

                backPressedList = null;
            }
        }

        /// <summary>
        /// Shows new fragment (only in split mode) - used on master fragment to display detail in split mode.
        /// </summary>
        /// <param name="parent">must be masterFragment, otherwise returns false</param>
        /// <param name="fragment">fragment to show</param>
        /// <returns>true if shown</returns>
        public bool ShowFragment(Controller controller, Fragment fragment, Fragment parent)
        {
            // Only the master may open a detail pane.
            if (parent != masterFragment) 
                return false;

            // if activity is in splitmode, show only detail controllers on detailContainer 
            if (splitMode && (controller is DocumentPreviewController || (controller is DetailController && !((DetailController)controller).IsEditMode)))
            {
                if (fragment is MFragment) 
                    ((MFragment)fragment).Show(Resource.Id.DetailContainer, SupportFragmentManager);

                detailFragment = fragment;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Should be called in MFragment's DetachFragment method. Handles finishing whole FragmentControllerActivity or
        /// back-stacking fragments.
        /// </summary>
        /// <param name="fragment"></param>
        public void FinishFragment(Fragment fragment)
        {
            // if FinishFragment is called from BackPressed routine, add fragment to backPressedList - this can
            // by used later by FragmentControllerActivity's BackPressed in order to determine later if fragment
            // back-stacked new fragment, or if fragment does not need to do anything more and can be finished
            if (isBackPressed)
            {
                // During back handling the decision is deferred to OnBackPressed.
                if (backPressedList != null)
                    backPressedList.Add(fragment);
            }
                // if FinishFragment is called outside on BackPressed routine (e.g. when user clicks task bar button),
                // finish the master fragment. This will finish FragmentControllerActivity completely -> all fragments
                // will call FinishFragment.
            else
            {
                // Finishing the master finishes the activity; other fragments are hidden and the
                // detail slot is cleared.
                if (fragment == masterFragment)
                    Finish();
                else
                {
                    // hide called fragment
                    if (fragment is MFragment)
                        ((MFragment)fragment).Hide();

                    if (fragment == detailFragment)
                        detailFragment = null;
                }
            }
        }
    }
}

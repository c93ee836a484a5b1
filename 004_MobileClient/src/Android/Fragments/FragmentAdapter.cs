/*
 * Supplies ViewPager pages built from fragments. FragmentAdapter serves a list of support-library
 * fragments through the support FragmentPagerAdapter. FragmentAdapter2 nests its own
 * FragmentPagerAdapter for platform fragments: each page add, hide, show and remove during one
 * pager update goes into a single transaction begun on first need, which FinishUpdate commits and
 * executes at once. Fragments are tagged by container id and position, so a page whose fragment
 * the manager still holds is reused rather than created again. FragmentListPagerAdapter feeds that
 * base from a list.
 */
using System;
using Android.Support.V4.App;
using System.Collections.Generic;
using Android.Views;
using Android.OS;
using Java.Lang;

namespace MobileClient.Android.Fragments
{
	class FragmentAdapter : FragmentPagerAdapter
	{
		/// <summary>
		/// Page order and count come straight from this list; the adapter keeps the caller's list
		/// reference.
		/// </summary>
		IList<global::Android.Support.V4.App.Fragment> fragments;


		public FragmentAdapter(FragmentManager fragmentManager, IList<global::Android.Support.V4.App.Fragment> fragments) : base (fragmentManager)
		{
			// Null is rejected here so GetItem and Count need no check.
			if (fragments == null)
			{
				throw new ArgumentNullException("fragments");
			}
			this.fragments = fragments;
		}

		public override global::Android.Support.V4.App.Fragment GetItem(int position)
		{
			return this.fragments[position];
		}

		public override int Count
		{
			get
			{
				return this.fragments.Count;
			}
		}
	}


    /// <summary>
    /// Platform pager adapter; its own page methods defer to the PagerAdapter base, and the
    /// fragment handling lives in the nested classes.
    /// </summary>
    class FragmentAdapter2 : global::Android.Support.V4.View.PagerAdapter
    {

        List<global::Android.App.Fragment> fragments;

        global::Android.App.FragmentManager mFragmentManager;

        public override int Count
        {
            get
            {
                return this.fragments.Count;
            }
        }

        public FragmentAdapter2(global::Android.App.FragmentManager fm)
        {
            this.mFragmentManager = fm;
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            // A page matches when its view is the page object itself.
            return view == @object;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            return base.InstantiateItem(container, position);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            base.DestroyItem(container, position, @object);
        }


        /// <summary>
        /// Follows the pager lifecycle: StartUpdate, then InstantiateItem, DestroyItem and
        /// SetPrimaryItem queue changes into mCurTransaction, then FinishUpdate commits them
        /// together.
        /// </summary>
        public abstract class FragmentPagerAdapter : global::Android.Support.V4.View.PagerAdapter
        {
            private static string TAG = "FragmentPagerAdapter";
            private static bool DEBUG = false;
            private readonly global::Android.App.FragmentManager mFragmentManager;
            /// <summary>
            /// Null between updates; the first page call after a commit begins a new transaction.
            /// </summary>
            private global::Android.App.FragmentTransaction mCurTransaction = null;
            /// <summary>
            /// The single page left visible; every other attached page is hidden.
            /// </summary>
            private global::Android.App.Fragment mCurrentPrimaryItem = null;

            /// <summary>
            /// Called only when no fragment with the page's tag is held by the manager.
            /// </summary>
            public abstract global::Android.App.Fragment getItem(int position);

            public FragmentPagerAdapter(global::Android.App.FragmentManager fm)
            {
                this.mFragmentManager = fm;
            }

            public override void StartUpdate(ViewGroup container)
            {
            }



            /// <summary>
            /// Tag example: container id 2131 and position 3 give "android:switcher:2131:3".
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                if (this.mCurTransaction == null)
                {
                    this.mCurTransaction = this.mFragmentManager.BeginTransaction();
                }
                long item_id = getItemId(position);
                string name = makeFragmentName(container.Id, item_id);
                // A fragment with the same tag (kept by the manager, as after the activity is
                // recreated) is used again; only a missing one is added.
                global::Android.App.Fragment fragment = this.mFragmentManager.FindFragmentByTag(name);
                if (fragment == null)
                {
                    fragment = getItem(position);
                    this.mCurTransaction.Add(container.Id, fragment, makeFragmentName(container.Id, item_id));
                }
                // Only the primary page stays visible; every other page is hidden.
                if (fragment != this.mCurrentPrimaryItem)
                {
                    this.mCurTransaction.Hide(fragment);
                }
                return fragment;
            }

            /// <summary>
            /// Removes rather than detaches, so the next InstantiateItem for that position asks
            /// getItem again.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
            {
                if (this.mCurTransaction == null)
                {
                    this.mCurTransaction = this.mFragmentManager.BeginTransaction();
                }
                this.mCurTransaction.Remove((global::Android.App.Fragment)obj);
            }

            /// <summary>
            /// Switching the primary page from A to B queues Hide(A) and Show(B) in one
            /// transaction; repeating the call for B changes nothing.
            /// </summary>
            public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj)
            {
                if (this.mCurTransaction == null)
                {
                    this.mCurTransaction = this.mFragmentManager.BeginTransaction();
                }
                global::Android.App.Fragment fragment = (global::Android.App.Fragment)obj;
                if (fragment != this.mCurrentPrimaryItem)
                {
                    if (this.mCurrentPrimaryItem != null)
                    {
                        this.mCurTransaction.Hide(this.mCurrentPrimaryItem);
                    }
                    if (fragment != null)
                    {
                        this.mCurTransaction.Show(fragment);
                    }
                    this.mCurrentPrimaryItem = fragment;
                }
            }

            public override void FinishUpdate(ViewGroup container)
            {
                if (this.mCurTransaction != null)
                {
                    // CommitAllowingStateLoss commits even after the activity saved its state,
                    // leaving that change out of the saved state; ExecutePendingTransactions
                    // applies it immediately so each page's view exists when IsViewFromObject
                    // compares it.
                    this.mCurTransaction.CommitAllowingStateLoss();
                    this.mCurTransaction = null;
                    this.mFragmentManager.ExecutePendingTransactions();
                }
            }

            public override bool IsViewFromObject(View view, Java.Lang.Object obj)
            {
                // Compares with the fragment's View, which is set only once its transaction has
                // executed.
                return ((global::Android.App.Fragment)obj).View == view;
            }

            /// <summary>
            /// No adapter state is kept; after recreation pages are found again by their tags.
            /// </summary>
            public override IParcelable SaveState()
            {
                return null;
            }

            public override void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
            {
            }

            /// <summary>
            /// Id equals position, so a page moved to another position gets a different tag.
            /// </summary>
            public long getItemId(int position)
            {
                return position;
            }

            private static string makeFragmentName(int viewId, long id)
            {
                return "android:switcher:" + viewId + ":" + id;
            }
        }



        /// <summary>
        /// Pages come from the public fragments list; Count follows that list's current size.
        /// </summary>
        public class FragmentListPagerAdapter : FragmentPagerAdapter
        {
            public List<global::Android.App.Fragment> fragments;

            public FragmentListPagerAdapter(global::Android.App.FragmentManager fm, List<global::Android.App.Fragment> fragments) : base(fm)
            {
                this.fragments = fragments;
            }

            public override global::Android.App.Fragment getItem(int position)
            {
                return this.fragments[position];
            }

            public override int Count
            {
                get
                {
                    return this.fragments.Count;
                }
            }
        }



    }
}

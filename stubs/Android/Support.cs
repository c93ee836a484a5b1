// Stand-in for the Android support libraries (Xamarin.Android.Support v4 and v7): support fragments share
// the framework fragments' workings; a DialogFragment shows its view in a dialog; the drawer, toolbar
// and AppCompat activity keep their state.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Support fragments run on the framework fragment code, so a support FragmentManager is the
    /// framework one bound to the activity, not the support library's own implementation.
    /// </summary>
    public class Fragment : Android.App.Fragment
    {
        public new FragmentActivity Activity => (FragmentActivity)base.Activity;

        public new FragmentManager FragmentManager => (FragmentManager)base.FragmentManager;
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);

        protected virtual void OnResumeFragments()
        {
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            OnResumeFragments();
        }

        /// <summary>
        /// Back pops the support fragments' back stack first.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate(null, 0))
                base.OnBackPressed();
        }
    }

    public class FragmentManager : Android.App.FragmentManager
    {
        internal FragmentManager(Android.App.Activity host)
            : base(host)
        {
        }

        public new FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public new Fragment FindFragmentById(int id) => base.FindFragmentById(id) as Fragment;
    }

    public class FragmentTransaction : Android.App.FragmentTransaction
    {
        internal FragmentTransaction(FragmentManager manager)
            : base(manager)
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; private set; }

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public void Dismiss()
        {
            if (Dialog != null && Dialog.IsShowing)
                Dialog.Dismiss();
            else
                Remove();
        }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);

        public virtual void OnDismiss(IDialogInterface dialog) => Remove();

        internal override void PerformCreateView()
        {
            Dialog = OnCreateDialog(null);
            base.PerformCreateView();
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.Dismissed = () => OnDismiss(Dialog);
        }

        internal override void PerformStart()
        {
            base.PerformStart();
            Dialog?.Show();
        }

        internal override void PerformDestroyView()
        {
            if (Dialog != null)
            {
                Dialog.Dismissed = null;
                Dialog.Dismiss();
                Dialog = null;
            }

            base.PerformDestroyView();
        }

        void Remove()
        {
            if (IsAdded)
                FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }
    }

    /// <summary>
    /// Pages of fragments: each page is its fragment, added to the pager's container view.
    /// </summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            manager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            // A new fragment is added and committed at once, whereas the support library looks up
            // an earlier fragment by a tag built from the container id and item id, reattaches it,
            // and commits in FinishUpdate.
            manager.BeginTransaction().Add(container.Id, fragment).Commit();
            return fragment;
        }

        /// <summary>
        /// The fragment is removed, whereas the support library only detaches it and keeps its
        /// state for when the page comes back.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => manager.BeginTransaction().Remove((Fragment)@object).Commit();

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method InstantiateItem was not overridden");

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method DestroyItem was not overridden");

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual IParcelable SaveState() => null;

        public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader)
        {
        }
    }
}

namespace Android.Support.V4.Widget
{
    /// <summary>
    /// Its first child is the content; the others are drawers, shown only while open.
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        readonly HashSet<Android.Views.View> open = new HashSet<Android.Views.View>();

        public DrawerLayout(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Any view is accepted and nothing is drawn or reported, whereas Android throws when the
        /// view is not a sliding drawer.
        /// </summary>
        public void OpenDrawer(Android.Views.View drawerView) => open.Add(drawerView);

        public void CloseDrawer(Android.Views.View drawerView) => open.Remove(drawerView);

        public bool IsDrawerOpen(Android.Views.View drawer) => open.Contains(drawer);
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context)
            : base(context)
        {
        }

        public Drawable NavigationIcon { get; set; }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBarActivity : Android.Support.V4.App.FragmentActivity
    {
        internal Android.Support.V7.Widget.Toolbar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = toolbar;
    }
}

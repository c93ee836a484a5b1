using System;
using Android.Support.V4.App;
using Android.OS;
using Android.Views;
using MobileClient.Android.Activities.Primitives;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Android.Managers;

namespace MobileClient.Android.Fragments.Primitives
{
	/// <summary>
	/// Adds menu-action dispatch, dashboard handling and manual show and hide to the guarded
	/// fragment.
	/// </summary>
	public class MFragment : ErrorHandlerFragment2
	{
		#region Fields

		private bool isInDashboard;

		#endregion


		#region Constructors

		public MFragment()
		{
			this.MenuActions = new MenuActions();
			this.IsInSidebar = false;
		}

		#endregion


		#region MenuActions

		public MenuActions MenuActions { get; private set; }

		#endregion


		#region Properties

		public virtual bool IsSidebarAllowed
		{
			get { return false; }
		}

		public bool IsInSidebar { get; set; }

		public new bool HasOptionsMenu
		{
			get { return base.HasOptionsMenu; }
			// Inside a dashboard, the fragment never contributes to the options menu, so setters
			// are ignored there.
			set
			{
				if (!this.isInDashboard)
					base.HasOptionsMenu = value;
			}
		}

		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.isInDashboard = this.Arguments != null && this.Arguments.GetBoolean("isindashboard");
			if (this.isInDashboard)
				base.HasOptionsMenu = false;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (this.MenuActions.Invoke(item))
				return true;

			return base.OnOptionsItemSelected(item);
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			if (this.MenuActions.Invoke(item))
				return true;

			return base.OnContextItemSelected(item);
		}

		#endregion


		#region Transition

		/// <summary>
		/// Stays -1 unless the fragment was shown through Show(). A non-negative value is the
		/// commit id used by Hide to pop the back stack.
		/// </summary>
		private int backStackId = -1;

		/// <summary>
		/// Do not mix with ControllerActivity.ShowDialog or other modal dialogs. This method can be helpful for transitioning betwen opening and closing activities.
		/// </summary>
		public void Show(int containerViewId, FragmentManager manager)
		{
			this.Show(containerViewId, manager, false, false);
		}

		/// <summary>
		/// Do not mix with ControllerActivity.ShowDialog or other modal dialogs. This method can be helpful for transitioning betwen opening and closing activities.
		/// </summary>
		public void Show(int containerViewId, FragmentManager manager, bool addToBackStack, bool animated)
		{
			if (manager == null)
				throw new ArgumentNullException("manager");

			using (FragmentTransaction transaction = manager.BeginTransaction())
			{
				if (addToBackStack)
					transaction.AddToBackStack(null);
				if (animated)
					transaction.SetCustomAnimations(Resource.Animation.push_in, Resource.Animation.push_out, Resource.Animation.pop_in, Resource.Animation.pop_out);
				this.Show(containerViewId, transaction);
			}
		}

		/// <summary>
		/// Do not mix with ControllerActivity.ShowDialog or other modal dialogs. This method can be helpful for transitioning betwen opening and closing activities.
		/// </summary>
		public void Show(int containerViewId, FragmentTransaction transaction)
		{
			if (transaction == null)
				throw new ArgumentNullException("transaction");

			transaction.Add(containerViewId, this);
			// The commit id is kept whether or not the transaction was added to the back stack,
			// and Hide pops by this id.
			this.backStackId = transaction.Commit();
		}

		/// <summary>
		/// Do not mix with ControllerActivity.ShowDialog or other modal dialogs. This method can be helpful for transitioning betwen opening and closing activities.
		/// </summary>
		public void Hide()
		{
			// If there is a commit id, the stack is popped inclusively to that entry. Otherwise a
			// plain remove transaction is committed.
			if (this.backStackId >= 0)
			{
				this.FragmentManager.PopBackStack(this.backStackId, FragmentManager.PopBackStackInclusive);
				this.backStackId = -1;
			}
			else
			{
				using (FragmentTransaction transaction = this.FragmentManager.BeginTransaction())
				{
					transaction.Remove(this);
					transaction.Commit();
				}
			}
		}

		#endregion


		#region Controller buttons

		public virtual void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
		{
		}

		#endregion


		#region Event handling

		public virtual void OnBackPressed()
		{
			if (this.Activity is FragmentControllerActivity)
				((FragmentControllerActivity) this.Activity).FinishFragment(this);
			else
				this.Activity.Finish();
		}

		#endregion


		#region Static methods

		public static T Instantiate<T>(Bundle arguments) where T : Fragment, new()
		{
			var result = new T();
			result.Arguments = arguments;

			return result;
		}

		/// <summary>
		/// Stores the controller in DataCache and passes only its key. The key is what OnCreate of
		/// the controller fragment and dialog reads back.
		/// </summary>
		public static T Instantiate<T>(Controller controller) where T : Fragment, new()
		{
			if (controller == null)
				throw new ArgumentNullException("controller");

			var arguments = new Bundle();
			arguments.PutString("controllerid", DataCache.InsertObject(controller));

			return Instantiate<T>(arguments);
		}

		#endregion
	}
}

/*
 * Restores the usual callback names on top of ErrorHandlerFragment. Each sealed OnSafe* override
 * forwards to a new virtual method named after the Fragment callback. That method's default calls
 * the parent's OnSafe* hook, which in turn calls Fragment. Subclasses can therefore override
 * OnCreate and the other callbacks as normal and still run inside the try/catch. For example,
 * Android calls the sealed OnCreate wrapper, which calls OnSafeCreate here, then the virtual
 * OnCreate, then base.OnSafeCreate, and finally Fragment.OnCreate.
 */
using Android.OS;
using Android.Views;

namespace MobileClient.Android.Fragments.Primitives
{
	public class ErrorHandlerFragment2 : ErrorHandlerFragment
	{
		#region Overridable lifecycle methods

		/// <summary>
		/// Declared with new, this hides the sealed override rather than replacing it. The platform
		/// still calls the wrapper, which reaches this method through OnSafeCreate. A call through
		/// a reference typed as Fragment or ErrorHandlerFragment reaches the wrapper, not this
		/// method.
		/// </summary>
		public new virtual void OnCreate(Bundle savedInstanceState)
		{
			// This must call base.OnSafeCreate and not this.OnSafeCreate, which would call
			// OnCreate again and recurse without end. The same holds for every method in this
			// region.
			base.OnSafeCreate(savedInstanceState);
		}

		public new virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return base.OnSafeCreateView(inflater, container, savedInstanceState);
		}

		public new virtual void OnDestroy()
		{
			base.OnSafeDestroy();
		}

		public new virtual void OnDestroyView()
		{
			base.OnSafeDestroyView();
		}

		public new virtual void OnStart()
		{
			base.OnSafeStart();
		}

		public new virtual void OnResume()
		{
			base.OnSafeResume();
		}

		public new virtual void OnPause()
		{
			base.OnSafePause();
		}

		public new virtual void OnStop()
		{
			base.OnSafeStop();
		}

		public new virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnSafeCreateOptionsMenu(menu, inflater);
		}

		public new virtual void OnPrepareOptionsMenu(IMenu menu)
		{
			base.OnSafePrepareOptionsMenu(menu);
		}

		public new virtual void OnDestroyOptionsMenu()
		{
			base.OnSafeDestroyOptionsMenu();
		}

		#endregion


		#region Implementation of ErrorHandlerFragment

		/// <summary>
		/// Sealed so subclasses cannot bypass the forwarding to the virtual OnCreate and the other
		/// callbacks.
		/// </summary>
		protected sealed override void OnSafeCreate(Bundle savedInstanceState)
		{
			this.OnCreate(savedInstanceState);
		}

		protected sealed override View OnSafeCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return this.OnCreateView(inflater, container, savedInstanceState);
		}

		protected sealed override void OnSafeDestroy()
		{
			this.OnDestroy();
		}

		protected sealed override void OnSafeDestroyView()
		{
			this.OnDestroyView();
		}

		protected sealed override void OnSafeStart()
		{
			this.OnStart();
		}

		protected sealed override void OnSafeResume()
		{
			this.OnResume();
		}

		protected sealed override void OnSafePause()
		{
			this.OnPause();
		}

		protected sealed override void OnSafeStop()
		{
			this.OnStop();
		}

		protected sealed override void OnSafeCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			this.OnCreateOptionsMenu(menu, inflater);
		}

		protected sealed override void OnSafePrepareOptionsMenu(IMenu menu)
		{
			this.OnPrepareOptionsMenu(menu);
		}

		protected sealed override void OnSafeDestroyOptionsMenu()
		{
			this.OnDestroyOptionsMenu();
		}

		#endregion
	}
}

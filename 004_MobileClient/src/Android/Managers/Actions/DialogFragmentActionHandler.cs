/*
 * Ties an action handler to a dialog, so going back dismisses that dialog instead of using the
 * base handler's navigation; a null dialog is rejected at construction.
 */
using System;
using Android.App;
using MobileClient.Android.Dialogs;
using MobileClient.Core.Controllers.Abstract;
using Fragment = Android.Support.V4.App.Fragment;

namespace MobileClient.Android.Managers
{
	class DialogFragmentActionHandler : AndroidActionHandler
	{
		protected BaseDialog Dialog
		{
			get;
			private set;
		}

		public DialogFragmentActionHandler(BaseDialog dialog, Activity activity) : base(activity)
		{
			if (dialog == null)
				throw new ArgumentNullException("dialog");

			Dialog = dialog;
		}

		public override void GoBack()
		{
			Dialog.Dismiss();
		}
	}
}

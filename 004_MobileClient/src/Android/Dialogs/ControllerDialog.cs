/*
 * A dialog bound to a controller looked up in DataCache by the "controllerid" string in the
 * fragment arguments. The controller gets an action handler tied to this dialog. Its CaptionRow1
 * sets the dialog title when the dialog is created and updates it on PropertyChanged while the
 * dialog is showing.
 */
using System;
using System.ComponentModel;
using Android.OS;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Android.Managers;

namespace MobileClient.Android.Dialogs
{
	public class ControllerDialog<T> : BaseDialog where T : Controller
	{
		#region Properties

		public T Controller { get; private set; }
		
		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Arguments are required and must carry "controllerid", as built by
			// MFragment.Instantiate(controller).
			if (this.Arguments == null)
				throw new ArgumentNullException("Arguments");

			this.Controller = DataCache.GetObject<T>(this.Arguments.GetString("controllerid"));
			this.Controller.ActionHandler = new DialogFragmentActionHandler(this, this.Activity);

			if (this.Controller != null)
				this.Controller.PropertyChanged += this.ControllerDialog_PropertyChanged;
		}

		public override void OnDestroy()
		{
			// Unsubscribing here means the controller no longer calls into a destroyed dialog.
			if (this.Controller != null)
				this.Controller.PropertyChanged -= this.ControllerDialog_PropertyChanged;

			base.OnDestroy();
		}

		public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var result = base.OnCreateDialog(savedInstanceState);
			result.SetTitle(this.Controller.CaptionRow1);
			return result;
		}

		#endregion


		#region Event handling

		private void ControllerDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes that arrive while no dialog is showing are ignored. OnCreateDialog reads
			// CaptionRow1 again the next time the dialog is created.
			if (this.Dialog == null || !this.Dialog.IsShowing)
				return;

			if (e.PropertyName == "CaptionRow1")
				this.Dialog.SetTitle(this.Controller.CaptionRow1);
		}

		#endregion
	}
}

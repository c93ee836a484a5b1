/*
 * Edits an application's key, username and password. On view creation the three inputs are filled
 * from the controller. Confirm copies them back and runs SaveCommand, and cancel runs
 * CancelCommand.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Core.Controllers;
using MobileClient.Core.Resources;

namespace MobileClient.Android.Dialogs
{
	public class ApplicationEditDialog : ControllerDialog<ApplicationEditController>
	{
		#region Fields

		private EditText keyInput;
		private EditText usernameInput;
		private EditText passwordInput;

		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.dialog_application_edit, null);

			keyInput = view.FindViewById<EditText>(Resource.Id.key);
			usernameInput = view.FindViewById<EditText>(Resource.Id.username);
			passwordInput = view.FindViewById<EditText>(Resource.Id.password);
			view.FindViewById<TextView>(Resource.Id.lable_key).Text = CoreResources.productkey;
			view.FindViewById<TextView>(Resource.Id.lable_username).Text = CoreResources.username;
			view.FindViewById<TextView>(Resource.Id.lable_password).Text = CoreResources.password;
			keyInput.Text = this.Controller.AppKey;
			usernameInput.Text = this.Controller.AppUsername;
			passwordInput.Text = this.Controller.AppPassword;

			// Clearing the KeyListener stops typed input but leaves the current text visible.
			if (this.Controller.Application != null)  // key of an existing application cannot be changed
				keyInput.KeyListener = null;

			// Confirm becomes BaseDialog's button 1 and cancel becomes button 2, which routes
			// clicks to the two overrides below.
			return this.CreateDialogView(inflater, view, CoreResources.confirm, CoreResources.cancel);
		}
		#endregion


		#region BaseDialog overrides

		protected override void OnButton1Click()
		{
			// The values are copied into the controller before SaveCommand runs, so the save sees
			// what the user typed rather than the values loaded in OnCreateView.
			this.Controller.AppKey = this.keyInput.Text;
			this.Controller.AppUsername = this.usernameInput.Text;
			this.Controller.AppPassword = this.passwordInput.Text;

			this.Controller.SaveCommand.Execute();

			this.Dialog.Dismiss();
		}

		/// <summary>
		/// This does not dismiss the dialog itself; closing is left to whatever the command does.
		/// </summary>
		protected override void OnButton2Click()
		{
			this.Controller.CancelCommand.Execute();
		}

		#endregion
	}
}

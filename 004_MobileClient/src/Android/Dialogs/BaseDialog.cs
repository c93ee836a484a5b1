/*
 * Base DialogFragment that places a subclass's content view inside a shared layout with up to
 * three buttons. Each button's click goes to a virtual OnButtonNClick hook that does nothing
 * unless overridden. After dismissal it raises DismissEvent. The dialog window resizes when the
 * soft keyboard opens.
 */
using System;
using Android.Support.V4.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace MobileClient.Android.Dialogs
{
	public class BaseDialog : DialogFragment
	{
		#region Events

		public event EventHandler DismissEvent;

		#endregion

		#region Public methods

		public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var result = base.OnCreateDialog(savedInstanceState);
			// AdjustResize shrinks the window when the soft keyboard appears, so inputs near the
			// bottom stay reachable.
			result.Window.SetSoftInputMode(SoftInput.AdjustResize);
			return result;
		}

		/// <summary>
		/// Missing labels are passed as null, which hides those buttons.
		/// </summary>
		protected View CreateDialogView(LayoutInflater inflater, View contentView, string button1)
		{
			return CreateDialogView(inflater, contentView, button1, null, null);
		}

		protected View CreateDialogView(LayoutInflater inflater, View contentView, string button1, string button2)
		{
			return CreateDialogView(inflater, contentView, button1, button2, null);
		}

		protected View CreateDialogView(LayoutInflater inflater, View contentView, string button1, string button2, string button3)
		{
			View view = inflater.Inflate(Resource.Layout.dialog_base, null);
			ViewGroup content = view.FindViewById<ViewGroup>(Resource.Id.content);
			Button button1View = view.FindViewById<Button>(Resource.Id.button_1);
			Button button2View = view.FindViewById<Button>(Resource.Id.button_2);
			Button button3View = view.FindViewById<Button>(Resource.Id.button_3);
			
			button1View.Text = button1;
			button2View.Text = button2;
			button3View.Text = button3;
			// A null label hides its button entirely. For example, CreateDialogView(inflater, v,
			// "OK") shows only button 1.
			button1View.Visibility = button1 == null ? ViewStates.Gone : ViewStates.Visible;
			button2View.Visibility = button2 == null ? ViewStates.Gone : ViewStates.Visible;
			button3View.Visibility = button3 == null ? ViewStates.Gone : ViewStates.Visible;
			// Handlers are attached to all three buttons, even hidden ones. Each click calls a
			// virtual hook, so the subclass's override decides what the button does.
			button1View.Click += (s, e) => {
				this.OnButton1Click();
			};
			button2View.Click += (s, e) => {
				this.OnButton2Click();
			};
			button3View.Click += (s, e) => {
				this.OnButton3Click();
			};

			// With a null contentView the content area stays empty and only the buttons are shown.
			if (contentView != null)
				content.AddView(contentView);
			
			return view;
		}

		protected virtual void OnButton1Click()
		{
		}

		protected virtual void OnButton2Click()
		{
		}

		protected virtual void OnButton3Click()
		{
		}

		#endregion


		#region Implementation of IDialogInterfaceOnDismissListener

		public override void OnDismiss(IDialogInterface dialog)
		{
			base.OnDismiss(dialog);

			// The event is raised after the base dismissal has run. The null check covers the case
			// where nobody has subscribed.
			if (this.DismissEvent != null)
				this.DismissEvent(this, EventArgs.Empty);
		}

		#endregion
	}
}

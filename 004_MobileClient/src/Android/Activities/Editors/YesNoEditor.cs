/*
 * Shows a yes/no editor value as a toggle button in a frame layout, and reads and writes its
 * checked state through the base editor's value calls.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using MobileClient.Core.Fields.Editors;
using MobileClient.Core.Resources;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Editors
{
	class YesNoEditor : AndroidEditor
	{
		ToggleButton button;

		public YesNoEditor(Context context, IYesNoEditor editor)
			: base(context, editor)
		{
			button = new ToggleButton(context);
			button.TextOn = CoreResources.yes;
			button.TextOff = CoreResources.no;
			FrameLayout container = new FrameLayout(context);
			container.AddView(button, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, GravityFlags.Left));
			View = container;
		}

		public override void SetValue(object value)
		{
			// A null value leaves the button's current state as it is rather than unchecking it.
			if (value == null)
				return;
			button.Checked = DataConverter.ToBool(value);
		}

		public override object GetValue()
		{
			return button.Checked;
		}
	}
}

/*
 * Shows a LookupController's values as radio-button rows. A row is checked when its ID equals the
 * ID of the controller's SelectedValue. Values are read live from controller.LookupValues on each
 * call.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using MobileClient.Core.Controllers;
using MobileClient.Core.Fields;
using MobileClient.Data;

namespace MobileClient.Android.Adapters
{
	public class LookupAdapter : BaseAdapter<LookupValue>
	{
		readonly LookupController controller;
		readonly LayoutInflater layoutInflater;
		public LookupAdapter(LookupController controller, LayoutInflater layoutInflater)
		{
			if (controller == null)
			{
				throw new ArgumentNullException("controller");
			}
			if (layoutInflater == null)
			{
				throw new ArgumentNullException("layoutInflater");
			}

			this.controller = controller;
			this.layoutInflater = layoutInflater;
		}
		public override MobileClient.Core.Fields.LookupValue this[int position]
		{
			get { return controller.LookupValues[position]; }
		}
		public override int Count
		{
			get
			{ return controller.LookupValues.Count; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A new view is inflated on every call, and convertView is not used.
			var view = layoutInflater.Inflate(Resource.Layout.ListView_Lookup, null);

			var radioButton = view.FindViewById<RadioButton>(Resource.Id.lookupradiobutton);

			var itemTextView = view.FindViewById<TextView>(Resource.Id.listitemrow1);

			// With no SelectedValue, no row is checked. string.Equals treats two null IDs as
			// equal, so a null selected ID checks every row whose ID is also null.
			radioButton.Checked = controller.SelectedValue != null && string.Equals(controller.SelectedValue.ID, controller.LookupValues[position].ID);
			itemTextView.Text = controller.LookupValues[position].Value;

			return view;
		}
	}
}

/*
 * Lists the rows of a DocumentListController's table, titling each row with the controller's title
 * field. A row is drawn in dark gray when the controller reports its document missing, and in
 * black otherwise. Count and items are read live from controller.Table.Rows.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using MobileClient.Core.Controllers;
using MobileClient.Data;

namespace MobileClient.Android.Adapters
{
	public class DocumentListAdapter : BaseAdapter<DataRow>
	{
		readonly LayoutInflater layoutInflater;
		readonly DocumentListController controller;
		public DocumentListAdapter(Context context, DocumentListController controller)
		{
			this.layoutInflater = LayoutInflater.From(context);
			this.controller = controller;
		}
		public override MobileClient.Data.DataRow this[int position]
		{
			get { return controller.Table.Rows[position]; }
		}
		public override int Count
		{
			get { return controller.Table.Rows.Count; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = layoutInflater.Inflate(Resource.Layout.ListView_Document, null);
			}

			var titleTextView = convertView.FindViewById<TextView>(Resource.Id.listitemrow1);
			titleTextView.Text = controller.GetTitleField().GetDisplayText(controller.Table.Rows[position]);

			// The colour is set in both branches because a recycled view may still carry the other
			// colour.
			if (!controller.DocumentExists(this[position]))
			{
				titleTextView.SetTextColor(global::Android.Graphics.Color.DarkGray);
			}
			else
			{
				titleTextView.SetTextColor(global::Android.Graphics.Color.Black);
			}

			return convertView;
		}
	}
}

/*
 * Fills list rows. Calendar items get a three-field row built from their title, subtitle and date,
 * and any other item is passed on to the base ListAdapter.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.ViewModels;

namespace MobileClient.Android.Adapters
{
	internal class CalendarListAdapter : ListAdapter
	{
		#region Constructors

		public CalendarListAdapter(ListController controller, IList<object> items, Context context) :
			base(controller, items, context)
		{
		}

		#endregion


		#region Overrides

		public override View GetView(object item, View convertView, ViewGroup parent)
		{
			if (item is CalendarItemViewModel)
			{
				CalendarItemViewModel calendarItem = (CalendarItemViewModel)item;
				// A recycled view is reused only if its Id is element_root. Otherwise a new
				// calendarlist_item row is inflated, so the three FindViewById calls below run
				// against the expected layout.
				if (convertView == null || convertView.Id != Resource.Id.element_root)
					convertView = this.LayoutInflater.Inflate(Resource.Layout.calendarlist_item, null);

				TextView title_tv = convertView.FindViewById<TextView>(Resource.Id.title_textview);
				TextView subtitle_tv = convertView.FindViewById<TextView>(Resource.Id.subtitle_textview);
				TextView date_tv = convertView.FindViewById<TextView>(Resource.Id.date_textview);

				// The colour is nullable and is cast only after this check. When it is null, the
				// row keeps the background it already had, either from its layout or from the view
				// being recycled.
				if (this.Controller.RowBackgroundColor != null)
					convertView.SetBackgroundColor((global::Android.Graphics.Color)this.Controller.RowBackgroundColor);

				title_tv.Text = calendarItem.Title;
				subtitle_tv.Text = calendarItem.Subtitle;
				date_tv.Text = calendarItem.Date;

				return convertView;
			}
			else
				return base.GetView(item, convertView, parent);
		}

		#endregion
	}
}

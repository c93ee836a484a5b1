/*
 * Shows an array of CalendarEvent items, each with its start time and title in a
 * ListView_Scheduler row.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Data;

namespace MobileClient.Android.Adapters
{
	class SchedulerListAdapter : BaseAdapter<CalendarEvent>
	{
		LayoutInflater layoutInflater;
		CalendarEvent[] items;
		public SchedulerListAdapter(SchedulerController controller, CalendarEvent[] items, Context context)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.layoutInflater = LayoutInflater.From(context);
			this.items = items;
		}
		public override CalendarEvent this[int position]
		{
			get { return items[position]; }
		}
		public override int Count
		{
			get { return items.Length; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = this[position];

			// A recycled view is reused only when its root Id marks it as a scheduler row.
			// Otherwise a new one is inflated.
			if (convertView == null || convertView.Id != Resource.Id.schedulerlistview)
			{
				convertView = layoutInflater.Inflate(Resource.Layout.ListView_Scheduler, null);
			}

			var dateTextView = convertView.FindViewById<TextView>(Resource.Id.schedulertime);
			var titleTextView = convertView.FindViewById<TextView>(Resource.Id.schedulerrow1);
			var locationTextView = convertView.FindViewById<TextView>(Resource.Id.schedulerrow2);

			#region Set-up
			// ToShortTimeString formats with the current culture, so 14:30 appears as "2:30 PM"
			// under en-US.
			dateTextView.Text = item.Start.ToShortTimeString();
			titleTextView.Text = item.Title;
			#endregion

			return convertView;
		}
	}
}

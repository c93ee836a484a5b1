/*
 * Supplies the calendar adapters that ListFragmentBase asks for: a flat item list gets a
 * CalendarListAdapter, and grouped data gets a DataTableGrouperAdapter using the calendar item
 * layout.
 */
using System.Collections.Generic;
using Android.OS;
using MobileClient.Android.Adapters;
using MobileClient.Core.Controllers;
using MobileClient.Data;
using MobileClient.Data.Observable;

namespace MobileClient.Android.Fragments
{
	public class CalendarFragment : ListFragmentBase<CalendarController>
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override void OnStart()
		{
			base.OnStart();
		}

		protected override global::Android.Widget.BaseAdapter GetAdapter(IList<object> items)
		{
			return new CalendarListAdapter(Controller, items, Activity);
		}

		protected override global::Android.Widget.BaseAdapter GetAdapter(ObservableDataGroupCollection tableGrouper)
		{
			var adapter = new DataTableGrouperAdapter(tableGrouper, Resource.Layout.calendarlist_item, Activity);
			// Each field is bound only when the controller supplies it, so a missing header, first
			// content or date field leaves that view unbound instead of binding null.
			if (Controller.GetHeaderField() != null)
				adapter.AddBinding(Resource.Id.tvHeader, Controller.GetHeaderField());
			if (Controller.GetContentField(0) != null)
				adapter.AddBinding(Resource.Id.tvContent1, Controller.GetContentField(0));
			if (Controller.GetDateField() != null)
				adapter.AddBinding(Resource.Id.tvDate, Controller.GetDateField());

			return adapter;
		}
	}
}

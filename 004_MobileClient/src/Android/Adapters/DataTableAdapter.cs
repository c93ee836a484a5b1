/*
 * Shows the rows of an IDataRowCollection in one layout, filling each bound TextView with the
 * display text its paired Field gives for the row. Bindings are added with AddBinding and applied
 * in GetView. The count is cached, so after rows change the caller must call NotifyDataSetChanged
 * for the list to see the new size.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

using MobileClient.Core.Fields;
using MobileClient.Data;

namespace MobileClient.Android.Adapters
{
	class DataTableAdapter : BaseAdapter<DataRow>
	{
		readonly LayoutInflater inflater;
		readonly IDataRowCollection rows;
		readonly int layoutResourceId;

		/// <summary>
		/// This snapshot of rows.Count is what the list sees until NotifyDataSetChanged refreshes
		/// it.
		/// </summary>
		int count;

		readonly List<Tuple<int, Field>> bindings = new List<Tuple<int, Field>>();

		public DataTableAdapter(IDataRowCollection rows, int layoutResourceId, Context context)
		{
			if (rows == null)
			{
				throw new ArgumentNullException("rows");
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			inflater = LayoutInflater.From(context);
			this.rows = rows;
			this.layoutResourceId = layoutResourceId;

			count = rows.Count;
		}
		public void AddBinding(int viewResourceId, Field field)
		{
			bindings.Add(new Tuple<int, Field>(viewResourceId, field));
		}
		public override void NotifyDataSetChanged()
		{
			count = rows.Count;
			base.NotifyDataSetChanged();
		}
		public override MobileClient.Data.DataRow this[int position]
		{
			get { return rows[position]; }
		}
		public override int Count
		{
			get { return count; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = inflater.Inflate(layoutResourceId, null);
			}

			var row = this[position];

			foreach (var binding in bindings)
			{
				var view = convertView.FindViewById<TextView>(binding.Item1);

				object text = null;

				// A null row or the DataRow.Empty placeholder gives every bound view empty text.
				if (row != null && row != DataRow.Empty)
				{
					text = binding.Item2.GetDisplayText(row);
				}

				if (view != null)
				{
					view.Text = text != null ? text.ToString() : "";
				}
			}

			return convertView;
		}
	}
}

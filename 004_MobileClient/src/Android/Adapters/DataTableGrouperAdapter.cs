/*
 * Flattens a collection of groups into one list in which each group takes a header position
 * followed by its rows. GetObject maps a flat position to either a group or a row. GetView then
 * picks the section layout for a group and the item layout for a row, and blanks the bound views
 * for DataRow.Empty or null. The total count is cached and recomputed only in
 * NotifyDataSetChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.Widget;

using MobileClient.Core.Fields;
using MobileClient.Data;
using MobileClient.Data.Observable;

namespace MobileClient.Android.Adapters
{
	class DataTableGrouperAdapter : BaseAdapter<DataRow>
	{
		readonly LayoutInflater inflater;
		readonly ObservableDataGroupCollection dataTableGrouper;
		readonly int layoutResourceId;

		int count;

		readonly List<Tuple<int, Field>> bindings = new List<Tuple<int, Field>>();

		public DataTableGrouperAdapter(ObservableDataGroupCollection dataTableGrouper, int layoutResourceId, Context context)
		{
			if (dataTableGrouper == null)
			{
				throw new ArgumentNullException("dataTableGrouper");
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			inflater = LayoutInflater.From(context);
			this.dataTableGrouper = dataTableGrouper;
			this.layoutResourceId = layoutResourceId;

			// Each group adds its rows plus one header. For example, groups of 3 and 2 rows give a
			// count of 7: header 0, rows 1–3, header 4, rows 5–6.
			count = dataTableGrouper.Sum(group => group.Count + 1);
		}
		public void AddBinding(int viewResourceId, Field field)
		{
			bindings.Add(new Tuple<int, Field>(viewResourceId, field));
		}
		/// <summary>
		/// Converts a flat position to a row index counted across all groups with headers skipped,
		/// and returns null on a header. With groups of 3 and 2, position 5 passes group 0 (ix
		/// becomes 4, groupIx 1) and returns 5−1−1=3. Position 4 returns null.
		/// </summary>
		public int? GetIndexOfSelectedItem(int totalIndex)
		{
			if (totalIndex == 0)
			{
				return null;
			}

			int ix = 0;
			int groupIx = 0;
			while (totalIndex >= ix + dataTableGrouper[groupIx].Count + 1)
			{
				if (totalIndex == ix + dataTableGrouper[groupIx].Count + 1)
				{
					return null;
				}
				ix += dataTableGrouper[groupIx].Count + 1;
				groupIx++;
			}

			return totalIndex - groupIx - 1;
		}
		private object GetObject(int position)
		{
			if (position < 0)
			{
				throw new ArgumentOutOfRangeException("position");
			}

			int ix = 0;
			int groupIx = 0;
			// Walks group spans until the position falls inside the current one. A position past
			// the last group throws ArgumentOutOfRangeException.
			while (ix + dataTableGrouper[groupIx].Count + 1 <= position)
			{
				ix = ix + dataTableGrouper[groupIx].Count + 1;
				groupIx++;

				if (groupIx >= dataTableGrouper.Count)
				{
					throw new ArgumentOutOfRangeException("position");
				}
			}

			// The first position of a span is the group header. Later positions index the group's
			// rows after subtracting the header.
			if (position == ix)
			{
				return dataTableGrouper[groupIx];
			}
			else
			{
				return dataTableGrouper[groupIx][position - ix - 1];
			}
		}
		public override void NotifyDataSetChanged()
		{
			count = dataTableGrouper.Sum(group => group.Count + 1);
			base.NotifyDataSetChanged();
		}
		public override MobileClient.Data.DataRow this[int position]
		{
			// Returns null at header positions, because a group is not a DataRow.
			get { return GetObject(position) as DataRow; }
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
			var obj = GetObject(position);

			if (obj is DataRow)
			{
				if (obj == DataRow.Empty)
				{
					// Discards a recycled section view, since it does not contain the bound
					// TextViews.
					if (convertView == null || convertView.Id == Resource.Id.section)
					{
						convertView = inflater.Inflate(layoutResourceId, null);
					}

					foreach (var binding in bindings)
					{
						var view = convertView.FindViewById<TextView>(binding.Item1);
						if (view != null)
						{
							view.Text = null;
						}
					}
				}
				else
				{
					if (convertView == null || convertView.Id == Resource.Id.section)
					{
						convertView = inflater.Inflate(layoutResourceId, null);
					}

					foreach (var binding in bindings)
					{
						var view = convertView.FindViewById<TextView>(binding.Item1);
						var text = binding.Item2.GetDisplayText((DataRow)obj);
						if (view != null)
						{
							view.Text = text != null ? text.ToString() : "";
						}
					}
				}
			}

			if (obj is ObservableDataGroup)
			{
				// Row views are replaced here, judged by the root Id not being section.
				if (convertView == null || convertView.Id != Resource.Id.section)
				{
					convertView = inflater.Inflate(Resource.Layout.ListView_Section, null);
				}

				var view = convertView.FindViewById<TextView>(Resource.Id.sectionheader);
				if (view != null)
				{
					view.Text = ((ObservableDataGroup)obj).Name;
				}
			}

			// A null entry inside a group is shown as a blank row.
			if (obj == null)
			{
				if (convertView == null || convertView.Id == Resource.Id.section)
				{
					convertView = inflater.Inflate(layoutResourceId, null);
				}

				foreach (var binding in bindings)
				{
					var view = convertView.FindViewById<TextView>(binding.Item1);
					if (view != null)
					{
						view.Text = null;
					}
				}
			}

			return convertView;
		}
	}
}

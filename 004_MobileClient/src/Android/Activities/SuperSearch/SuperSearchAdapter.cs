/*
 * Shows search results as one flat list in which each group contributes a header row followed by
 * its rows. Count and GetObject share that layout, and GetView inflates a section header or an
 * item row depending on what GetObject returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Managers;
using MobileClient.Core.ViewModels;
using MobileClient.Data;

namespace MobileClient.Android.Activities.SuperSearch
{
    class SuperSearchAdapter : BaseAdapter<DataRow>
    {
        public List<SuperSearchGroup> searchResults { get; set; }
        public SuperSearchAdapter(Context context, List<SuperSearchGroup> searchResults)
            : base()
        {
            this.searchResults = searchResults;
            this.inflater = LayoutInflater.From(context);
        }

        public override DataRow this[int position]
        {
            // Rows are fetched through GetObject instead, since a position may be a group header.
            get { throw new NotSupportedException(); }
        }

        internal object GetObject(int position)
        {
            if (position < 0) 
                throw new ArgumentOutOfRangeException("position");

            int itemCount = 0;
            int itemTable = 0;
            // Each group spans its items plus one header row. With group sizes 2 and 3, position 4
            // skips group 0 (rows 0 to 2) and stops in group 1 with itemCount 3. It then returns
            // that group's item 4 − 3 − 1 = 0.
            while (itemCount + (searchResults[itemTable].Items.Count + 1) <= position)
            {
                itemCount += searchResults[itemTable].Items.Count + 1;
                itemTable++;
                // Running past the last group means the position is beyond Count − 1.
                if (itemTable >= searchResults.Count)
                    throw new ArgumentOutOfRangeException("position");
            }

            if (position == itemCount) return searchResults[itemTable];
            return searchResults[itemTable].Items[position - itemCount - 1];
        }

        public override int Count
        {
            get
            {
                int ret = 0; 
                foreach (SuperSearchGroup group in searchResults)
                {
                    ret++;
                    ret += group.Items.Count;
                }
                return ret;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A group shows its caption as a section header, an item its list's title.
			var obj = GetObject(position);
			var group = obj as SuperSearchGroup;
			if (group != null)
			{
				convertView = inflater.Inflate(Resource.Layout.ListView_Section, null);
				convertView.FindViewById<TextView>(Resource.Id.sectionheader).Text = group.Caption;
			}
			else
			{
				convertView = inflater.Inflate(Resource.Layout.ListView_Default, null);
				// The title comes from the first group containing the row, so a row found in
				// several groups uses that first group's GetTitle.
				convertView.FindViewById<TextView>(Resource.Id.listitemrow1).Text = searchResults.First(g => g.Items.Contains((DataRow)obj)).GetTitle((DataRow)obj);
			}
			return convertView;
		}

        public Context context { get; set; }
        public LayoutInflater inflater { get; set; }
    }
}

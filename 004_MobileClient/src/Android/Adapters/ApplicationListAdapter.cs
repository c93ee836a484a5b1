/*
 * Lists MCApplication entries, showing each one's Name in a ListView_Login row. The sequence is
 * kept as given, so Count and the indexer query it on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;
using MobileClient.Core.Model;

namespace MobileClient.Android.Adapters
{
	class ApplicationListAdapter : BaseAdapter<MCApplication>
	{
		LayoutInflater inflater;
		IEnumerable<MCApplication> apps { get; set; }
		public ApplicationListAdapter(IEnumerable<MCApplication> apps, Context context)
		{
			if (apps == null)
			{
				throw new ArgumentNullException("apps");
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.inflater = LayoutInflater.FromContext(context);

			this.apps = apps;
		}
		public override MCApplication this[int position]
		{
			get
			{
				// ElementAt counts from the start on each call unless the sequence supports
				// indexing.
				return apps.ElementAt(position);
			}
		}
		public override int Count
		{
			get { return apps.Count(); }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled view is reused as it is, and only its title text is replaced.
			if (convertView == null)
			{
				convertView = inflater.Inflate(Resource.Layout.ListView_Login, null);
			}

			var title = convertView.FindViewById<TextView>(Resource.Id.logintitle);
			if (title != null)
			{
				title.Text = apps.ElementAt(position).Name;
			}

			return convertView;
		}
	}
}

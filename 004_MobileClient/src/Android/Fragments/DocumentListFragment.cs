/*
 * Lists documents through ListFragmentBase with a ListAdapter and adds a long-press menu whose
 * only possible entry deletes the pressed row. The menu builder and the selection handler both map
 * a list position straight to the same index in Controller.Table.Rows, so list rows are taken to
 * line up one to one with table rows.
 */
using Android.OS;
using Android.Widget;
using Android.Views;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using Android.Content;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Resources;
using Android.Webkit;
using MobileClient.Android.Adapters;
using MobileClient.Service;
using MobileClient.Data;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Android.Activities;
using MobileClient.Android.Fragments.Primitives;

namespace MobileClient.Android.Fragments
{
	public class DocumentListFragment : ListFragmentBase<DocumentListController>
	{
		ListView docList;
		BaseAdapter adapter;

		public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = base.OnCreateViewOverride(inflater, container, savedInstanceState);
			RegisterForContextMenu(ListView);
			return view;
		}

		protected override BaseAdapter GetAdapter(IList<object> items)
		{
			return new Adapters.ListAdapter(Controller, items, Activity);
		}

		#region Context menu
		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			// Clearing first leaves delete as the only entry, offered only for a row that exists
			// as a document; otherwise the menu has no items.
			menu.Clear();
			var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
			if (Controller.Table != null && Controller.DocumentExists(Controller.Table.Rows.ElementAtOrDefault(info.Position)))
			{
				menu.Add(CoreResources.delete);
			}
		}

		public override bool OnContextItemSelected(IMenuItem item)
		{
			var info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;
			// The menu holds at most the delete entry, so any selection is treated as delete, and
			// returning true marks it handled even when Table is null.
			if (Controller.Table != null)
			{
				Controller.DeleteDocumentCommand.ExecuteIfPossible(Controller.Table.Rows.ElementAtOrDefault(info.Position));
			}
			return true;
		}
		#endregion

		private void docList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (Controller.Table != null)
			{
				Controller.RowSelectedCommand.ExecuteIfPossible(Controller.Table.Rows.ElementAtOrDefault(e.Position));
			}
		}
	}
}

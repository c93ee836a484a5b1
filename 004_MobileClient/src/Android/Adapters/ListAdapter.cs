/*
 * Shows a list of view-model objects: three-part items, plain items and section headers. Each kind
 * gets its own layout and a holder object stored in the view's Tag. The item holders use
 * BindingManager to push view-model property changes into their TextViews. When a view is
 * recycled, the sealed GetView detaches the previous holder before the item overload builds a new
 * one, and subclasses override that item overload. Under a SelectionListController, selected rows
 * are shaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Java.Lang;

using MvvmBase.DataBinding;

using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.ViewModels;
using MobileClient.Data;

namespace MobileClient.Android.Adapters
{
	class ListAdapter : BaseAdapter<object>
	{
		protected ListController Controller { get; private set; }
		protected LayoutInflater LayoutInflater { get; private set; }
		/// <summary>
		/// The list is kept by reference, and Count and the indexer read it on each call.
		/// </summary>
		readonly IList<object> items;
		public ListAdapter(ListController controller, IList<object> items, Context context)
		{
			if(controller == null)
			{
				throw new ArgumentNullException("controller");
			}
			if(items == null)
			{
				throw new ArgumentNullException("items");
			}
			if(context == null)
			{
				throw new ArgumentNullException("context");
			}

			Controller = controller;
			this.items = items;

			LayoutInflater = LayoutInflater.From(context);
		}
		public override object this[int position]
		{
			get { return items[position]; }
		}
		public override int Count
		{
			get { return items.Count; }
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		/// <summary>
		/// Sealed so subclasses override the item-based overload instead; this one resolves the
		/// position and unbinds a recycled view's holder from the view model it showed before.
		/// </summary>
		public sealed override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = this[position];
			if (convertView != null && convertView.Tag is ThreePartViewHolder)
			{
				((ThreePartViewHolder)convertView.Tag).Unbind();
			}
			if (convertView != null && convertView.Tag is ListItemViewHolder)
			{
				((ListItemViewHolder)convertView.Tag).Unbind();
			}
			return GetView(item, convertView, parent);
		}
		public virtual View GetView(object item, View convertView, ViewGroup parent)
		{
			DataRow rowCore = null;

			// ThreePartListItemViewModel is tested first in an else-if chain, so an item matching
			// both types gets the three-part layout.
			if (item is ThreePartListItemViewModel)
			{
				var row_ = (ThreePartListItemViewModel)item;
				rowCore = row_.row;
				// The recycled view is reinflated when its root Id shows it came from a different
				// layout.
				if (convertView == null || convertView.Id != Resource.Id.threepartlistitem)
				{
					convertView = LayoutInflater.Inflate(Resource.Layout.ListView_ThreePart, null);
				}
				// A new holder replaces the Tag on each call and binds to this item's view model.
				convertView.Tag = new ThreePartViewHolder(convertView, row_, Controller);
			}
			else if (item is ListItemViewModel)
			{
				var row_ = (ListItemViewModel)item;
				rowCore = row_.row;
				if (convertView == null || convertView.Id != Resource.Id.listitem)
				{
					convertView = LayoutInflater.Inflate(Resource.Layout.ListView_Default, null);
				}
				convertView.Tag = new ListItemViewHolder(convertView, row_, Controller);
			}
			// This is a separate if. Section items leave rowCore null, so the selection shading
			// below is skipped for them.
			if (item is ListSectionViewModel)
			{
				var row_ = (ListSectionViewModel)item;
				if (convertView == null || convertView.Id != Resource.Id.section)
				{
					convertView = LayoutInflater.Inflate(Resource.Layout.ListView_Section, null);
				}
				convertView.Tag = new SectionViewHolder(convertView, row_, Controller);
			}

			// Runs after the holder constructors, so under a SelectionListController this colour
			// replaces RowBackgroundColor. Both branches set a colour because views are recycled.
			if (Controller is SelectionListController && rowCore != null)
			{
				if (((SelectionListController)Controller).SelectedRows.Contains(rowCore))
				{
					convertView.SetBackgroundColor(Color.LightGray);
				}
				else
				{
					convertView.SetBackgroundColor(Color.White);
				}
			}

			return convertView;
		}
		public class ThreePartViewHolder : Java.Lang.Object
		{
			BindingManager<ThreePartListItemViewModel> bindingManager;
			readonly TextView row1;
			readonly TextView row2;
			readonly View frontContainer;
			readonly View textContainer;
			readonly TextView frontRow;
			public ThreePartViewHolder(View view, ThreePartListItemViewModel viewModel, ListController controller)
			{
				bindingManager = new BindingManager<ThreePartListItemViewModel>(viewModel);

				frontContainer = view.FindViewById(Resource.Id.listitemleftcontainer);
				textContainer = view.FindViewById(Resource.Id.listtextcontainer);
				frontRow = view.FindViewById<TextView>(Resource.Id.listitemfront2row);
				row1 = view.FindViewById<TextView>(Resource.Id.listitem2row1);
				row2 = view.FindViewById<TextView>(Resource.Id.listitem2row2);

				((LinearLayout.LayoutParams)frontContainer.LayoutParameters).Weight = (float)viewModel.FrontWidth;
				((LinearLayout.LayoutParams)textContainer.LayoutParameters).Weight = (float)viewModel.BackWidth;

				if (controller.RowBackgroundColor != null)
				{
					view.SetBackgroundColor((Color)controller.RowBackgroundColor);
				}

				#region Set-up
				frontRow.Text = viewModel.FrontTitle;
				row1.Text = viewModel.Title;
				row2.Text = viewModel.Subtitle;
				#endregion

				#region Bindings
				bindingManager.AddBinding("Title", new Action<string>(obj => row1.Text = obj));
				bindingManager.AddBinding("Subtitle", new Action<string>(obj => row2.Text = obj));
				bindingManager.AddBinding("FrontTitle", new Action<string>(obj => frontRow.Text = obj));
				bindingManager.AddBinding("FrontWidth", new Action<double>(obj => ((LinearLayout.LayoutParams)frontContainer.LayoutParameters).Weight = (float)obj));
				bindingManager.AddBinding("BackWidth", new Action<double>(obj => ((LinearLayout.LayoutParams)textContainer.LayoutParameters).Weight = (float)obj));

				// Null colours are ignored, so the container keeps whatever background it already
				// has.
				bindingManager.AddBinding("FrontTitleBackgroundColor", new Action<object>(obj =>
				{
					if (obj != null)
					{
						frontContainer.SetBackgroundColor((Color)obj);
					}
				}
				));

				bindingManager.AddBinding("FrontTitleFontColor", new Action<object>(obj =>
				{
					if (obj != null)
					{
						frontRow.SetTextColor((Color)obj);
					}
				}
				));
				#endregion
			}
			public void Unbind()
			{
				// Clearing Source detaches the manager from the view model this holder was built
				// for.
				bindingManager.Source = null;
			}
		}
		public class ListItemViewHolder : Java.Lang.Object
		{
			BindingManager<ListItemViewModel> bindingManager;

			readonly TextView row1;
			readonly TextView row2;
			public ListItemViewHolder(View view, ListItemViewModel viewModel, ListController controller)
			{
				bindingManager = new BindingManager<ListItemViewModel>(viewModel);

				row1 = view.FindViewById<TextView>(Resource.Id.listitemrow1);
				row2 = view.FindViewById<TextView>(Resource.Id.listitemrow2);

				if (controller.RowBackgroundColor != null)
				{
					view.SetBackgroundColor((Color)controller.RowBackgroundColor);
				}

				#region Set-up
				row1.Text = viewModel.Title;
				row2.Text = viewModel.Subtitle;
				#endregion

				#region Bindings
				bindingManager.AddBinding("Title", new Action<string>(obj => row1.Text = obj));
				bindingManager.AddBinding("Subtitle", new Action<string>(obj => row2.Text = obj));
				#endregion
			}
			public void Unbind()
			{
				bindingManager.Source = null;
			}
		}
		public class SectionViewHolder : Java.Lang.Object
		{
			readonly TextView rowHeader;
			public SectionViewHolder(View view, ListSectionViewModel viewModel, ListController controller)
			{
				rowHeader = view.FindViewById<TextView>(Resource.Id.sectionheader);

				// The header background is changed only when the controller supplies a colour.
				if (controller.HeaderBackgroundColor != null)
				{
					view.SetBackgroundColor((Color)controller.HeaderBackgroundColor);
				}

				rowHeader.Text = viewModel.Name;
			}
		}
	}
}

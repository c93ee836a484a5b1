/*
 * Shows a searchable list screen bound to a list controller. OnCreate sets up a delay timer that
 * applies the search view's query to the controller on the main thread, and OnCreateViewOverride
 * wires the list view, the search bar text, a scroll-driven search bar offset and the controller's
 * DataLoadedEvent. Each data load chooses an adapter, on the main thread, by the type of the
 * controller's ItemsMvvm. A tap runs the row command for an item or opens JumpActivity for a
 * section, and overlay buttons add rows or switch filters. Several paths cast the controller to
 * ListController, so it must be one.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;

using MobileClient.Android.Adapters;
using MobileClient.Core.Controllers;
using MobileClient.Data.Observable;
using MobileClient.Data;
using MobileClient.Android.Activities;
using MobileClient.Core;
using Android.Graphics.Drawables;
using MobileClient.Android.Fragments.Primitives;
using Android.Text;
using Android.Content.Res;

using MobileClient.Core.Controllers.Abstract;
using System.Linq;
using System;
using Talnolio.Common;

namespace MobileClient.Android.Fragments
{
	public abstract class ListFragmentBase<T> : MControllerFragment<T> where T : ListControllerBase<IListSource>
	{

		/// <summary>
		/// Set once in OnCreateViewOverride and read by the handlers through ListView.
		/// </summary>
		private ListView listView { get; set; }

		public ListView ListView
		{
			get
			{
				return this.listView;
			}
		}

		private BaseAdapter adapter { get; set; }

		public override bool IsSidebarAllowed
		{
			get
			{
				return true;
			}
		}

		private bool isGrouped;

		private DelayTimer searchDelayTimer;

		private SearchView searchView;

		
		#region GetAdapter

		/// <summary>
		/// Implemented by subclasses; ListFragment returns a ListAdapter, which listView_ItemClick
		/// requires.
		/// </summary>
		protected abstract BaseAdapter GetAdapter(IList<object> items);

		#endregion GetAdapter


		#region Lifecylce

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Without a controller the timer and options menu are left unset.
			if (Controller == null)
			{
				return;
			}



			// Fires after 1000 ms; queries under 3 characters reset search: "ab" gives default
			// mode with no query, "abc" gives SearchQuery mode with "abc".
			this.searchDelayTimer = new CoreDelayTimer(() => {

				ApplicationManager.OSManager.RunOnMainThread(() => 
				{
					// The timer can fire after the activity began finishing; the view is then left
					// untouched.
					if (this.Activity.IsFinishing)
					{
						return;
					}

					if (this.searchView.Query != null && this.searchView.Query.Length >= 3)
					{
						this.Controller.SearchMode = SearchMode.SearchQuery;
						this.Controller.SearchQuery = this.searchView.Query;
					}
					else
					{
						this.Controller.SearchMode = SearchMode.Default;
						this.Controller.SearchQuery = null;
					}
					this.UpdateView();
					
				});
			}, 1000);

			// Needed for OnCreateOptionsMenu to be called for this fragment.
			this.HasOptionsMenu = true;

		}


		public override global::Android.Views.View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			
			try
			{
				var view = inflater.Inflate(Resource.Layout.listview, container, false);


				this.listView = view.FindViewById<ListView>(Resource.Id.listView);
				
				this.listView.ItemClick += this.listView_ItemClick;
				


				this.listView.FastScrollEnabled = true;
				this.listView.FastScrollAlwaysVisible = true;



				global::Android.Views.View searchBar = view.FindViewById(Resource.Id.searchbar);
				EditText  searchBarEditText = view.FindViewById<EditText>(Resource.Id.searchbartext);

				// Unlike the timed search view, the bar applies each change at once, even one
				// character; an empty field returns to default mode.
				searchBarEditText.TextChanged += (object s, global::Android.Text.TextChangedEventArgs e) => 
				{
					this.Controller.SearchQuery = searchBarEditText.Text;

					if (string.IsNullOrEmpty(searchBarEditText.Text))
					{
						this.Controller.SearchMode = SearchMode.Default;
					}
					else
					{
						this.Controller.SearchMode = SearchMode.SearchQuery;
					}
				};



				// Slides the search bar with the list through a negative top margin. Past the
				// first row the margin is minus the a7softnavbar height; on the first row it is
				// -(height - firstChild.Top) / 2, so with height 56 a row top of 56 gives 0 and a
				// row top of 16 gives -20.
				this.listView.Scroll += (object s, AbsListView.ScrollEventArgs e) => {


					try
					{

						var a7softnavbarheight = this.Resources.GetDimensionPixelOffset(Resource.Dimension.a7softnavbar);

						var negOffset = -this.Resources.GetDimensionPixelOffset(Resource.Dimension.a7softnavbar);
						if (this.listView.FirstVisiblePosition == 0)
						{

							int plus = 0;
							View firstChild = this.listView.GetChildAt(0);
							if (firstChild != null)
							{
								plus = a7softnavbarheight - firstChild.Top;
							}

							negOffset = -plus / 2;
						}

						// Copying the current parameters keeps width, height and other margins;
						// only TopMargin changes.
						searchBar.LayoutParameters = new FrameLayout.LayoutParams(searchBar.LayoutParameters)
						{
							TopMargin = negOffset,
						};

					}
					catch (Exception)
					{

					}

				};

				// Scrollbar sits right by default; a true "smallview" argument moves it left.
				this.listView.VerticalScrollbarPosition = ScrollbarPosition.Right;

				if (this.Arguments != null)
				{
					if (this.Arguments.GetBoolean("smallview", false))
					{
						this.listView.VerticalScrollbarPosition = ScrollbarPosition.Left;

					}
				}

				// Subscribes, then runs the handler once so data loaded before the view existed is
				// shown.
				this.Controller.DataLoadedEvent += this.Controller_DataChanged;

				this.Controller_DataChanged(null, EventArgs.Empty);

				return view;

			}
			catch (Exception ex)
			{
				// On failure the error is shown and null returned, leaving the fragment without a
				// view.
				this.Controller.AppManager.ErrorService.ShowException(ex);

				return null;
			}

		}

		private async void UpdateView()
		{
			
		}


		#endregion Lifecylce


		#region Overrides

		/// <summary>
		/// Uses the listview_row layout and binds heading and subheading only to fields the
		/// controller names; a null field leaves that text view unbound.
		/// </summary>
		protected virtual BaseAdapter GetAdapter(IDataRowCollection rows)
		{
			DataTableAdapter adapter = new DataTableAdapter(rows, Resource.Layout.listview_row, this.Activity);

			if (((ListController)(object)this.Controller).GetTitleField() != null)
			{
				adapter.AddBinding(Resource.Id.textViewHeading, ((ListController)(object)this.Controller).GetTitleField());

			}

			if (((ListController)(object)this.Controller).GetSubtitleField() != null)
			{
				adapter.AddBinding(Resource.Id.textViewSubheading, ((ListController)(object)this.Controller).GetSubtitleField());

			}

			return adapter;
		}

		/// <summary>
		/// Same bindings as the row overload, applied to grouped data.
		/// </summary>
		protected virtual BaseAdapter GetAdapter(ObservableDataGroupCollection tableGrouper)
		{
			DataTableGrouperAdapter adapter = new DataTableGrouperAdapter(tableGrouper, Resource.Layout.listview_row, this.Activity);

			if (((ListController)(object)this.Controller).GetTitleField() != null)
			{
				adapter.AddBinding(Resource.Id.textViewHeading, ((ListController)(object)this.Controller).GetTitleField());

			}

			if (((ListController)(object)this.Controller).GetSubtitleField() != null)
			{
				adapter.AddBinding(Resource.Id.textViewSubheading, ((ListController)(object)this.Controller).GetSubtitleField());

			}

			return adapter;
		}

		#endregion Overrides


		private void LoadAdapters()
		{
		}

		/// <summary>
		/// Adapter changes are posted to the main thread, where view changes must happen.
		/// </summary>
		private void Controller_DataChanged(object sender, EventArgs e)
		{
			try
			{
				if (this.Activity.IsFinishing)
				{
					return;
				}

				ApplicationManager.OSManager.RunOnMainThread(() => 
				{
					try
					{



						// A ListItemSource goes straight to GetAdapter; a ListSectionSource is
						// flattened by FlatListAdapter first; any other source keeps the current
						// adapter.
						if (this.Controller.ItemsMvvm is ListItemSource)
						{
							this.listView.Adapter = GetAdapter((ListItemSource)this.Controller.ItemsMvvm);
						}
						if (this.Controller.ItemsMvvm is ListSectionSource)
						{
							var flatListAdapter = new FlatListAdapter((ListSectionSource)this.Controller.ItemsMvvm);


							this.listView.Adapter = GetAdapter(flatListAdapter);
						}

	
					}
					catch (Exception)
					{

					}

					

				});
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Taps are handled only when the list shows a ListAdapter.
		/// </summary>
		private void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{


			var listAdapter = this.listView.Adapter as ListAdapter;
			if (listAdapter == null)
			{
				return;
			}

			var item = listAdapter[e.Position];

			// An item tap passes its row to RowSelectedCommand, which runs only if possible.
			if (item is Core.ViewModels.ListItemViewModel)
			{
				((ListController)(object)this.Controller).RowSelectedCommand.ExecuteIfPossible(((Core.ViewModels.ListItemViewModel)item).row);
			}

			// A section tap opens JumpActivity; controller and list view go in as DataCache keys,
			// because an Intent cannot carry these objects directly.
			if (item is Core.ViewModels.ListSectionViewModel)
			{
				try
				{

					var startActivityIntent = new Intent(this.Activity, typeof(JumpActivity));
					startActivityIntent.PutExtra("controller", DataCache.InsertObject(this.Controller));
					startActivityIntent.PutExtra("listview", DataCache.InsertObject(this.ListView));
					this.Activity.StartActivity(startActivityIntent);

				}
				catch (Exception ex)
				{
					this.Controller.AppManager.ErrorService.ShowException(ex);
				}
			}

			// Refreshes the list after every handled tap.
			listAdapter.NotifyDataSetChanged();


		}

		private void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{

		}

		public override void OnCreateOptionsMenu(global::Android.Views.IMenu menu, global::Android.Views.MenuInflater inflater)
		{

			base.OnCreateOptionsMenu(menu, inflater);
		}


		/// <summary>
		/// Adds an add-row button when CanAdd is true, then one button per filter.
		/// </summary>
		public override void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
		{
			if (this.Controller.CanAdd)
			{
				var buttonView = inflater.Inflate(Resource.Layout.floatingbarbuttonview, container, false);

				var imageView = buttonView.FindViewById<ImageView>(Resource.Id.imageView);
				var textView = buttonView.FindViewById<TextView>(Resource.Id.textView);
				imageView.SetImageDrawable(new IconDrawable2(this.Activity, "\uE772"));
				textView.Text = Core.Resources.CoreResources.addnew;

				buttonView.SetBackgroundResource(Resource.Drawable.ripple_overlay_menuitem_onclick);


				// Runs AddRowCommand, then hides the overlay; the host activity must be a
				// MainActivity.
				buttonView.Click += (object s, EventArgs e) => {
					// add row

					this.Controller.AddRowCommand.Execute();

					((MainActivity)this.Activity).HideOverlayMenu();
				};

				container.AddView(buttonView);

			}
			if (this.Controller.Filters != null && this.Controller.Filters.Count() > 0)
			{

				// filter is declared inside the loop, so each button keeps its own filter and a
				// tap sets Controller.Filter to it.
				for (int i = 0; i < this.Controller.Filters.Count(); i++)
				{
					var filter = this.Controller.Filters.ElementAt(i);

					var buttonView = inflater.Inflate(Resource.Layout.floatingbarbuttonview, container, false);

					var imageView = buttonView.FindViewById<ImageView>(Resource.Id.imageView);
					var textView = buttonView.FindViewById<TextView>(Resource.Id.textView);
					imageView.SetImageDrawable(new IconDrawable2(this.Activity, "\uE789"));
					textView.Text = filter.Caption;

					buttonView.SetBackgroundResource(Resource.Drawable.ripple_overlay_menuitem_sync);


					buttonView.Click += (object s, EventArgs e) => {
						this.Controller.Filter = filter;

						((MainActivity)this.Activity).HideOverlayMenu();
					};

					container.AddView(buttonView);

				}

			}

			base.OnCreateOverlayButtons(inflater, container);
		}

			
	}


	/// <summary>
	/// Concrete list screen for any ListControllerBase&lt;IListSource&gt;; items are adapted
	/// through ListAdapter.
	/// </summary>
	public class ListFragment : ListFragmentBase<ListControllerBase<IListSource>>
	{



		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// Casts the controller to ListController, which ListAdapter needs.
		/// </summary>
		protected override BaseAdapter GetAdapter(IList<object> items)
		{
			return new ListAdapter((ListController)(object)this.Controller, items, this.Activity);
		}
	}

}

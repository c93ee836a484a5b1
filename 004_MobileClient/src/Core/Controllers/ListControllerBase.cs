using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;

namespace MobileClient.Core.Controllers
{
	public enum SearchMode
	{
		Default,
		SearchQuery
	}

	/// <summary>
	/// How a list's jump screen shows its sections: four to a line, or one.
	/// </summary>
	public enum JumpListStyle
	{
		Dynamic,
		Static
	}

	/// <summary>
	/// A list of items that can be searched and filtered. The items are loaded when first asked
	/// for and again whenever the search or the filter changes; DataLoadedEvent follows each load.
	/// The view's "filters" are { "caption", "where" } objects; the first is applied at start.
	/// </summary>
	public abstract class ListControllerBase<TSource> : Controller where TSource : class
	{
		bool loaded;
		TSource itemsMvvm;
		SearchMode searchMode;
		string searchQuery;
		Filter filter;

		public event EventHandler DataLoadedEvent;

		protected ListControllerBase(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			Filters = view == null ? new List<Filter>() : view.Get("filters", new List<Filter>());
			filter = Filters.FirstOrDefault();
			AddRowCommand = new Command(AddRow, () => CanAdd);
		}

		public TSource ItemsMvvm
		{
			get
			{
				EnsureLoaded();
				return itemsMvvm;
			}
			protected set { SetProperty(ref itemsMvvm, value); }
		}

		public SearchMode SearchMode
		{
			get { return searchMode; }
			set
			{
				if (SetProperty(ref searchMode, value))
					Reload();
			}
		}

		/// <summary>The text searched for while SearchMode is SearchQuery.</summary>
		public string SearchQuery
		{
			get { return searchQuery; }
			set
			{
				if (SetProperty(ref searchQuery, value) && searchMode == SearchMode.SearchQuery)
					Reload();
			}
		}

		public IList<Filter> Filters { get; private set; }

		/// <summary>The filter applied to the items; setting it loads them again.</summary>
		public Filter Filter
		{
			get { return filter; }
			set
			{
				if (SetProperty(ref filter, value))
					Reload();
			}
		}

		public virtual bool CanAdd
		{
			get { return false; }
		}

		/// <summary>Opens a new item, when CanAdd.</summary>
		public Command AddRowCommand { get; private set; }

		protected bool IsLoaded
		{
			get { return loaded; }
		}

		protected void EnsureLoaded()
		{
			if (!loaded)
				Reload();
		}

		/// <summary>
		/// Loads the items with the current search and filter and raises DataLoadedEvent.
		/// </summary>
		public void Reload()
		{
			loaded = true;
			LoadData();
			DataLoadedEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Sets ItemsMvvm from the data, with the current search and filter.</summary>
		protected abstract void LoadData();

		protected virtual void AddRow()
		{
		}
	}
}

using System.Collections.Generic;
using MobileClient.Core.ViewModels;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// The items of a list controller: a ListItemSource, or a ListSectionSource of sections.
	/// </summary>
	public interface IListSource
	{
	}

	/// <summary>
	/// The items of a list without sections (ListItemViewModel).
	/// </summary>
	public class ListItemSource : List<object>, IListSource
	{
		public ListItemSource(IEnumerable<object> items)
			: base(items)
		{
		}
	}

	/// <summary>
	/// The sections of a list, each with its items.
	/// </summary>
	public class ListSectionSource : List<ListSectionViewModel>, IListSource
	{
	}

	/// <summary>
	/// The sections of a ListSectionSource in one list: each section, then its items.
	/// </summary>
	public class FlatListAdapter : List<object>
	{
		public FlatListAdapter(ListSectionSource sections)
		{
			foreach (var section in sections)
			{
				Add(section);
				AddRange(section.Items);
			}
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using MobileClient.Data;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A list of dated rows (a ListController): each shows its "header" column, its first
	/// "content" column and its "date" column. Without "search" columns, a search looks in the header.
	/// </summary>
	public class CalendarController : ListController
	{
		readonly Field headerField;
		readonly IList<Field> contentFields;
		readonly Field dateField;

		public CalendarController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			headerField = Field.Create(appManager, view.Get<string>("header"));
			contentFields = view.Get("content", new List<string>()).Select(c => Field.Create(appManager, c)).ToList();
			dateField = Field.Create(appManager, view.Get<string>("date"));
		}

		public Field GetHeaderField()
		{
			return headerField;
		}

		/// <summary>The i-th content field, or null.</summary>
		public Field GetContentField(int i)
		{
			return contentFields.ElementAtOrDefault(i);
		}

		public Field GetDateField()
		{
			return dateField;
		}

		protected override Field SearchField
		{
			get { return headerField; }
		}

		protected override ListItemViewModel CreateItem(DataRow row)
		{
			return new CalendarItemViewModel(row, headerField, GetContentField(0), dateField);
		}
	}
}

using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using MobileClient.Data;
using MobileClient.Providers;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// The rows of a configured table. The view's settings: "table"; "title", "subtitle" and
	/// "front" columns; "section" (rows grouped into sections by its value, in "order");
	/// "order" (SQL); "search" (the columns the search text is looked for in, by default the
	/// title); "filters"; "canAdd"; "detail" (the view a row opens in); "rowColor",
	/// "headerColor"; "jumpList" (Dynamic or Static).
	/// </summary>
	public class ListController : ListControllerBase<IListSource>
	{
		readonly Field titleField;
		readonly Field subtitleField;
		readonly Field frontField;
		readonly Field sectionField;
		string keyColumn;
		object keyValue;
		DataTable table;

		public ListController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			TableName = view.Get<string>("table");
			titleField = Field.Create(appManager, view.Get<string>("title"));
			subtitleField = Field.Create(appManager, view.Get<string>("subtitle"));
			frontField = Field.Create(appManager, view.Get<string>("front"));
			sectionField = Field.Create(appManager, view.Get<string>("section"));
			var rowColor = view.Get<string>("rowColor");
			var headerColor = view.Get<string>("headerColor");
			RowBackgroundColor = rowColor == null ? null : ApplicationManager.OSManager.GetColor(rowColor);
			HeaderBackgroundColor = headerColor == null ? null : ApplicationManager.OSManager.GetColor(headerColor);
			JumpListStyle = view.Get("jumpList", JumpListStyle.Dynamic);
			RowSelectedCommand = new Command<DataRow>(OnRowSelected);
			appManager.Data.Changed += (s, name) =>
			{
				if (IsLoaded && name == TableName)
					Reload();
			};
		}

		public string TableName { get; private set; }

		/// <summary>The rows shown, with their sections in Table.Groups.</summary>
		public DataTable Table
		{
			get
			{
				EnsureLoaded();
				return table;
			}
		}

		public Field GetTitleField()
		{
			return titleField;
		}

		public Field GetSubtitleField()
		{
			return subtitleField;
		}

		/// <summary>The platform's colour of a row, or null.</summary>
		public object RowBackgroundColor { get; private set; }

		/// <summary>The platform's colour of a section's header, or null.</summary>
		public object HeaderBackgroundColor { get; private set; }

		public JumpListStyle JumpListStyle { get; private set; }

		/// <summary>Opens the row (a DataRow of Table) in the detail view.</summary>
		public Command RowSelectedCommand { get; private set; }

		public override bool CanAdd
		{
			get { return View.Get("canAdd", false) && View.Get<string>("detail") != null; }
		}

		/// <summary>
		/// Shows only the rows whose keyColumn holds keyValue (the rows of a record's sub view);
		/// new rows get that value.
		/// </summary>
		public void SetParentRow(string keyColumn, object keyValue)
		{
			this.keyColumn = keyColumn;
			this.keyValue = keyValue;
			if (IsLoaded)
				Reload();
		}

		protected override void LoadData()
		{
			var conditions = new List<string>();
			var parameters = new Dictionary<string, object>();
			if (Filter != null && Filter.Where != null)
				conditions.Add(Filter.Where);
			if (keyColumn != null)
			{
				conditions.Add(LocalDataProvider.Quote(keyColumn) + " = $key");
				parameters["$key"] = keyValue;
			}
			var searchColumns = View.Get("search", SearchField == null ? new List<string>() : new List<string> { SearchField.Column });
			if (SearchMode == SearchMode.SearchQuery && !string.IsNullOrEmpty(SearchQuery) && searchColumns.Count > 0)
			{
				conditions.Add(string.Join(" OR ", searchColumns.Select(c => LocalDataProvider.Quote(c) + " LIKE $search")));
				parameters["$search"] = "%" + SearchQuery + "%";
			}
			var where = conditions.Count == 0 ? null : string.Join(" AND ", conditions.Select(c => "(" + c + ")"));
			table = AppManager.Data.LoadTable(TableName, where, View.Get<string>("order"), parameters,
				sectionField == null ? null : new SectionGenerator(sectionField));

			if (table.Groups == null)
			{
				ItemsMvvm = new ListItemSource(table.Rows.Select(CreateItem));
				return;
			}
			var sections = new ListSectionSource();
			foreach (var group in table.Groups)
				sections.Add(new ListSectionViewModel(group.Name, Enumerable.Range(0, group.Count).Select(i => CreateItem(group[i])).ToList()));
			ItemsMvvm = sections;
		}

		/// <summary>The column searched when the view names no "search" columns: the rows' title.</summary>
		protected virtual Field SearchField
		{
			get { return titleField; }
		}

		/// <summary>The item that shows the row.</summary>
		protected virtual ListItemViewModel CreateItem(DataRow row)
		{
			if (frontField != null)
				return new ThreePartListItemViewModel(row, frontField, titleField, subtitleField, HeaderBackgroundColor, null);
			return new ListItemViewModel(row, titleField, subtitleField);
		}

		protected virtual void OnRowSelected(DataRow row)
		{
			var detail = CreateDetailController(row, false);
			if (detail != null)
				ActionHandler.ShowController(detail);
		}

		protected override void AddRow()
		{
			var row = DetailController.NewRow(AppManager, TableName);
			if (keyColumn != null)
				row[keyColumn] = keyValue;
			ActionHandler.ShowController(CreateDetailController(row, true));
		}

		/// <summary>
		/// The controller of the "detail" view for the row (a DetailController), or null
		/// without one. isNew: the row is a new one, not yet stored.
		/// </summary>
		protected virtual Controller CreateDetailController(DataRow row, bool isNew)
		{
			var detail = View.Get<string>("detail");
			return detail == null ? null : new DetailController(AppManager, AppManager.Configuration.GetView(detail), row, isNew);
		}

		class SectionGenerator : IDataGroupGenerator
		{
			readonly Field field;

			public SectionGenerator(Field field)
			{
				this.field = field;
			}

			public string GetGroupName(DataRow row)
			{
				return field.GetDisplayText(row);
			}
		}
	}

	/// <summary>
	/// A list whose rows are picked: a tap adds the row to SelectedRows or takes it out.
	/// </summary>
	public class SelectionListController : ListController
	{
		public SelectionListController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			SelectedRows = new List<DataRow>();
		}

		public IList<DataRow> SelectedRows { get; private set; }

		protected override void OnRowSelected(DataRow row)
		{
			if (!SelectedRows.Remove(row))
				SelectedRows.Add(row);
			OnPropertyChanged(nameof(SelectedRows));
		}
	}
}

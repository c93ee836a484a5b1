using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using MobileClient.Data;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// One record of a table, shown and edited. The view's settings: "table", "header" (the
	/// columns of the header's two lines), "fields", "canEdit", "canDelete". Editing writes into
	/// the row; SaveChanges stores it in the local data (queued for upload), DiscardChanges
	/// puts the old values back. A new record starts in edit mode.
	/// </summary>
	public class DetailController : Controller
	{
		readonly List<Field> fields;
		readonly List<Field> headerFields;
		bool isNew;
		bool isEditMode;
		DetailRowViewModel detailRow;

		public DetailController(ApplicationManager appManager, MobileView view, DataRow row, bool isNew = false)
			: base(appManager, view)
		{
			fields = CreateFields(appManager, view);
			headerFields = view.Get("header", new List<string>()).Select(c => fields.FirstOrDefault(f => f.Column == c) ?? Field.Create(appManager, c)).ToList();
			Icon = view.GetIcon(appManager, false);
			Row = row;
			this.isNew = isNew;
			isEditMode = isNew;
			row.PropertyChanged += (s, e) => Refresh();
			Refresh();

			EditCommand = new Command(() => IsEditMode = true);
			SaveChangesCommand = new Command(SaveChanges);
			DiscardChangesCommand = new Command(() =>
			{
				var wasNew = this.isNew;
				Discard();
				if (wasNew)
					ActionHandler.GoBack();
			});
			DeleteCommand = new Command(Delete);
			FieldSelectedCommand = new Command<Field>(OnFieldSelected);
		}

		public DataRow Row { get; private set; }

		/// <summary>The fields as shown now; a new one after every change of the row or the mode.</summary>
		public DetailRowViewModel DetailRow
		{
			get { return detailRow; }
			private set { SetProperty(ref detailRow, value); }
		}

		public bool IsEditMode
		{
			get { return isEditMode; }
			private set
			{
				if (SetProperty(ref isEditMode, value))
					Refresh();
			}
		}

		public bool CanEdit
		{
			get { return View.Get("canEdit", false); }
		}

		public bool CanDelete
		{
			get { return View.Get("canDelete", false); }
		}

		/// <summary>The action fields (call, mail, map, web) that have a value.</summary>
		public IEnumerable<Field> ButtonFields
		{
			get { return fields.Where(f => f is IActionField && f.HasDisplayText(Row)); }
		}

		public Command EditCommand { get; private set; }
		public Command SaveChangesCommand { get; private set; }
		public Command DiscardChangesCommand { get; private set; }
		public Command DeleteCommand { get; private set; }

		/// <summary>
		/// In edit mode opens the field's editor or lookup; otherwise runs its action or opens
		/// its sub view.
		/// </summary>
		public Command FieldSelectedCommand { get; private set; }

		/// <summary>Leaving while editing discards the changes.</summary>
		public override Task<bool> CanCloseAsync()
		{
			if (IsEditMode)
				Discard();
			return Task.FromResult(true);
		}

		/// <summary>
		/// A new row of the table, in a table of its own, to open in a DetailController with isNew.
		/// </summary>
		public static DataRow NewRow(ApplicationManager appManager, string tableName)
		{
			var table = new DataTable(tableName);
			foreach (var column in appManager.Configuration.GetTable(tableName).Columns)
				table.Columns.Add(new DataColumn(column.ColumnName, column.DataType));
			var row = table.NewRow();
			table.Rows.Add(row);
			return row;
		}

		internal static List<Field> CreateFields(ApplicationManager appManager, MobileView view)
		{
			return view.Get("fields", new JArray()).Select((f, i) => Field.Create(appManager, (JObject)f, i)).ToList();
		}

		/// <summary>
		/// Runs the field's action for the row, or shows the rows of its sub view.
		/// </summary>
		internal static void Open(Controller owner, Field field, DataRow row)
		{
			var actionField = field as IActionField;
			var subview = field as SubviewField;
			if (actionField != null)
				actionField.Action(row);
			else if (subview != null && row != null)
			{
				var list = (ListController)owner.AppManager.CreateController(subview.View);
				list.SetParentRow(subview.Key, row["id"]);
				owner.ActionHandler.ShowController(list);
			}
		}

		void Refresh()
		{
			var content = fields.Where(f => f.Group != 1 && (f is SubviewField || f.HasDisplayText(Row)));
			var edit = fields.Where(f => !f.ReadOnly && !(f is SubviewField));
			DetailRow = new DetailRowViewModel(
				headerFields.Select(f => new DetailFieldViewModel(f, Row)).ToList(),
				content.Select(f => new DetailFieldViewModel(f, Row)).ToList(),
				edit.Select(f => new DetailFieldViewModel(f, Row)).ToList());
		}

		void OnFieldSelected(Field field)
		{
			if (!IsEditMode)
				Open(this, field, Row);
			else if (field.ReadOnly)
				return;
			else if (field is LookupField)
				ActionHandler.ShowController(new LookupController(AppManager, (LookupField)field, Row));
			else if (field.Editor != null)
				ActionHandler.ShowController(new EditFieldController(AppManager, field.Caption, Row, new[] { field.Editor }));
		}

		void SaveChanges()
		{
			AppManager.Data.SaveChanges(Row.ParentTable);
			isNew = false;
			IsEditMode = false;
		}

		/// <summary>
		/// Puts the row's old values back (a new row is dropped) and leaves edit mode.
		/// </summary>
		void Discard()
		{
			if (isNew)
				Row.ParentTable.Rows.Remove(Row);
			else if (Row.State == DataRowState.Modified)
			{
				foreach (var column in Row.ParentTable.Columns)
				{
					var old = Row[column.ColumnName, RowVersion.Old];
					if (!Equals(old, Row[column]))
						Row[column] = old;
				}
				Row.ParentTable.Rows.SetChangesApplied(Row);
			}
			isNew = false;
			IsEditMode = false;
		}

		void Delete()
		{
			var table = Row.ParentTable;
			table.Rows.Remove(Row);
			AppManager.Data.SaveChanges(table);
			ActionHandler.GoBack();
		}
	}

	/// <summary>
	/// Edits a row with the editors; the platform writes their values on confirm.
	/// </summary>
	public class EditFieldController : Controller
	{
		public EditFieldController(ApplicationManager appManager, string caption, DataRow row, IList<Fields.Editors.IEditor> editors)
			: base(appManager)
		{
			CaptionRow1 = caption;
			Row = row;
			Editors = editors;
		}

		public DataRow Row { get; private set; }
		public IList<Fields.Editors.IEditor> Editors { get; private set; }
	}

	/// <summary>
	/// The choices of a lookup field, from its lookup table in the order of their text; the
	/// choice made is written into the row.
	/// </summary>
	public class LookupController : Controller
	{
		LookupValue selectedValue;

		public LookupController(ApplicationManager appManager, LookupField field, DataRow row)
			: base(appManager)
		{
			CaptionRow1 = field.Caption;
			LookupValues = appManager.Data.LoadTable(field.LookupTable, null, Providers.LocalDataProvider.Quote(field.LookupColumn)).Rows
				.Select(r => new LookupValue((string)r["id"], System.Convert.ToString(r[field.LookupColumn], System.Globalization.CultureInfo.CurrentCulture))).ToList();
			selectedValue = LookupValues.FirstOrDefault(v => Equals(v.ID, field.GetValue(row)));
			ValueSelectedCommand = new Command<LookupValue>(value =>
			{
				if (!Equals(row[field.Column], value.ID))
					row[field.Column] = value.ID;
				SelectedValue = value;
				ActionHandler.GoBack();
			});
		}

		public IList<LookupValue> LookupValues { get; private set; }

		public LookupValue SelectedValue
		{
			get { return selectedValue; }
			private set { SetProperty(ref selectedValue, value); }
		}

		/// <summary>Writes the chosen LookupValue's ID into the row and closes.</summary>
		public Command ValueSelectedCommand { get; private set; }
	}

	/// <summary>
	/// Fields of one configured record ("table", "row": its id, "fields"); a field's tap runs its
	/// action.
	/// </summary>
	public class ShortcutController : Controller
	{
		public ShortcutController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			Fields = DetailController.CreateFields(appManager, view);
			FieldSelectedCommand = new Command<Field>(field => DetailController.Open(this, field, Row));
		}

		public IList<Field> Fields { get; private set; }

		/// <summary>The record, once MvvmLoadDataAsync has loaded it (null when there is none).</summary>
		public DataRow Row { get; private set; }

		public Command FieldSelectedCommand { get; private set; }

		public Task MvvmLoadDataAsync()
		{
			return Task.Run(() =>
			{
				var rows = AppManager.Data.LoadTable(View.Get<string>("table"), "id = $id", null,
					new Dictionary<string, object> { ["$id"] = View.Get<string>("row") }).Rows;
				Row = rows.Count == 0 ? null : rows[0];
			});
		}
	}
}

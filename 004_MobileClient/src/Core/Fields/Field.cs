using System;
using System.Collections.Generic;
using System.Globalization;
using MobileClient.Core.Fields.Editors;
using MobileClient.Core.Resources;
using MobileClient.Data;
using MobileClient.Providers;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Fields
{
	/// <summary>
	/// One configured value of a record: a column with its caption, group, position and editor.
	/// Made from a view's field settings by Create; its "kind" picks the class and the editor:
	/// text, number, datetime, date, time, yesno, phone, mail, hyperlink, address (with
	/// "directions"), calendarevent, id, lookup, subview.
	/// </summary>
	public class Field
	{
		string format;

		protected Field(ApplicationManager appManager, JObject settings, int position)
		{
			AppManager = appManager;
			Settings = settings;
			Column = (string)settings["column"];
			Caption = (string)settings["caption"] ?? Column;
			Id = (string)settings["id"] ?? Column ?? Caption;
			Group = (int?)settings["group"] ?? 0;
			ReadOnly = (bool?)settings["readOnly"] ?? false;
			Position = position;
			var kind = (string)settings["kind"];
			format = kind == "number" ? "N" + ((int?)settings["decimals"] ?? 0) : kind == "date" ? "d" : kind == "time" ? "t" : null;
		}

		protected ApplicationManager AppManager { get; private set; }
		protected JObject Settings { get; private set; }

		public string Id { get; private set; }
		public string Column { get; private set; }
		public string Caption { get; private set; }
		/// <summary>The detail shows fields by group; group 1 only while editing.</summary>
		public int Group { get; private set; }
		public bool ReadOnly { get; private set; }
		public int Position { get; private set; }
		/// <summary>The editor that writes the field's value, or null when it has none.</summary>
		public IEditor Editor { get; private set; }

		/// <summary>
		/// The field the settings describe (a JSON object of a view's "fields", or just
		/// { "column": name }).
		/// </summary>
		public static Field Create(ApplicationManager appManager, JObject settings, int position = 0)
		{
			var kind = (string)settings["kind"] ?? "text";
			Field field;
			switch (kind)
			{
				case "phone": field = new PhoneField(appManager, settings, position); break;
				case "mail": field = new MailField(appManager, settings, position); break;
				case "hyperlink": field = new HyperlinkField(appManager, settings, position); break;
				case "address": field = new AddressField(appManager, settings, position); break;
				case "calendarevent": field = new CalendarEventField(appManager, settings, position); break;
				case "id": field = new IDField(appManager, settings, position); break;
				case "lookup": field = new LookupField(appManager, settings, position); break;
				case "subview": field = new SubviewField(appManager, settings, position); break;
				default: field = new Field(appManager, settings, position); break;
			}
			if (field.Column != null && !field.ReadOnly)
				field.Editor = field.CreateEditor(kind);
			return field;
		}

		public static Field Create(ApplicationManager appManager, string column)
		{
			return column == null ? null : Create(appManager, new JObject { ["column"] = column });
		}

		IEditor CreateEditor(string kind)
		{
			var multiline = (bool?)Settings["multiline"] ?? false;
			switch (kind)
			{
				case "text":
				case "address":
					return new TextFieldEditor(Caption, Column, TextEditorKeyboardLayout.Default, multiline);
				case "phone":
					return new TextFieldEditor(Caption, Column, TextEditorKeyboardLayout.Phone, false);
				case "mail":
					return new TextFieldEditor(Caption, Column, TextEditorKeyboardLayout.Email, false);
				case "hyperlink":
					return new TextFieldEditor(Caption, Column, TextEditorKeyboardLayout.Url, false);
				case "number":
					return new NumberFieldEditor(Caption, Column, (int?)Settings["decimals"] ?? 0);
				case "datetime":
					return new DateFieldEditor(Caption, Column, DateEditorType.DateTime);
				case "date":
					return new DateFieldEditor(Caption, Column, DateEditorType.Date);
				case "time":
					return new DateFieldEditor(Caption, Column, DateEditorType.Time);
				case "yesno":
					return new YesNoFieldEditor(Caption, Column);
				default:
					return null;
			}
		}

		/// <summary>The row's value of the field's column, or null.</summary>
		public object GetValue(DataRow row)
		{
			if (row == null || Column == null || row.ParentTable == null || !row.ParentTable.Columns.Contains(Column))
				return null;
			var value = row[Column];
			return value as string == "" ? null : value;
		}

		/// <summary>
		/// Whether the row holds a value for the field. Every field shows one value; index is
		/// the value's number among them.
		/// </summary>
		public virtual bool HasDisplayText(DataRow row, int index = 0)
		{
			return GetValue(row) != null;
		}

		/// <summary>
		/// The field's value as shown, or CoreResources.FieldNoValue when the row holds none.
		/// </summary>
		public virtual string GetDisplayText(DataRow row, int index = 0)
		{
			var value = GetValue(row);
			if (value == null)
				return CoreResources.FieldNoValue;
			if (value is bool)
				return (bool)value ? CoreResources.yes : CoreResources.no;
			if (value is DateTime)
				return ((DateTime)value).ToString(format ?? "g", CultureInfo.CurrentCulture);
			if (value is IFormattable && format != null)
				return ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}

		/// <summary>The caption the field's button shows for the row.</summary>
		public virtual string GetCaption(DataRow row)
		{
			return Caption;
		}
	}

	/// <summary>
	/// A field whose value the phone can act on (call, mail, map, browse).
	/// </summary>
	public interface IActionField
	{
		void Action(DataRow row);
	}

	public class PhoneField : Field, IActionField
	{
		internal PhoneField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}

		public void Action(DataRow row)
		{
			if (HasDisplayText(row))
				ApplicationManager.SystemManager.Call(Caption, Convert.ToString(GetValue(row), CultureInfo.InvariantCulture));
		}
	}

	public class MailField : Field, IActionField
	{
		internal MailField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}

		public void Action(DataRow row)
		{
			if (HasDisplayText(row))
				ApplicationManager.SystemManager.Mail(null, null, new[] { Convert.ToString(GetValue(row), CultureInfo.InvariantCulture) }, null, null);
		}
	}

	public class AddressField : Field, IActionField
	{
		internal AddressField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}

		public void Action(DataRow row)
		{
			if (HasDisplayText(row) && ((bool?)Settings["directions"] ?? false))
				ApplicationManager.SystemManager.Directions(null, Convert.ToString(GetValue(row), CultureInfo.InvariantCulture));
			else if (HasDisplayText(row))
				ApplicationManager.SystemManager.Map(Convert.ToString(GetValue(row), CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Puts the row in the phone's calendar: the column is the subject, "start", "end" and
	/// "notes" name the other columns.
	/// </summary>
	public class CalendarEventField : Field, IActionField
	{
		internal CalendarEventField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}

		public void Action(DataRow row)
		{
			if (HasDisplayText(row))
				ApplicationManager.SystemManager.CreateCalendarEvent(new CalendarSync
				{
					Subject = GetDisplayText(row),
					Notes = Settings["notes"] == null ? null : Convert.ToString(row[(string)Settings["notes"]], CultureInfo.InvariantCulture),
					Start = ((DateTime)row[(string)Settings["start"]]).ToUniversalTime(),
					End = ((DateTime)row[(string)Settings["end"]]).ToUniversalTime(),
				});
		}
	}

	public class HyperlinkField : Field, IActionField
	{
		internal HyperlinkField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}

		public void Action(DataRow row)
		{
			if (HasDisplayText(row))
				ApplicationManager.SystemManager.WWW(Convert.ToString(GetValue(row), CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// The record's key.
	/// </summary>
	public class IDField : Field
	{
		internal IDField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
		}
	}

	/// <summary>
	/// A value chosen from another table: the column holds that table's id, the field shows its
	/// "lookup": { "table", "value" } column.
	/// </summary>
	public class LookupField : Field
	{
		internal LookupField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
			LookupTable = (string)settings["lookup"]["table"];
			LookupColumn = (string)settings["lookup"]["value"];
		}

		public string LookupTable { get; private set; }
		public string LookupColumn { get; private set; }

		public override string GetDisplayText(DataRow row, int index = 0)
		{
			var value = GetValue(row);
			if (value == null)
				return base.GetDisplayText(row, index);
			foreach (var found in AppManager.Data.LoadTable(LookupTable, "id = $id", null, new Dictionary<string, object> { ["$id"] = value }).Rows)
				return Convert.ToString(found[LookupColumn], CultureInfo.CurrentCulture);
			return base.GetDisplayText(row, index);
		}
	}

	/// <summary>
	/// The rows of another view that belong to the record: its "view" shows the rows whose "key"
	/// column holds the record's id. Its text is their count.
	/// </summary>
	public class SubviewField : Field
	{
		internal SubviewField(ApplicationManager appManager, JObject settings, int position)
			: base(appManager, settings, position)
		{
			View = (string)settings["view"];
			Key = (string)settings["key"];
		}

		public string View { get; private set; }
		public string Key { get; private set; }

		public object Icon
		{
			get { return AppManager.Configuration.GetView(View).GetIcon(AppManager, false); }
		}

		public object SubViewIcon
		{
			get { return Icon; }
		}

		public string SubViewCaption
		{
			get { return Caption; }
		}

		public override bool HasDisplayText(DataRow row, int index = 0)
		{
			return row != null;
		}

		public override string GetDisplayText(DataRow row, int index = 0)
		{
			if (row == null)
				return CoreResources.FieldNoValue;
			var table = AppManager.Configuration.GetView(View).Get<string>("table");
			var rows = AppManager.Data.LoadTable(table, LocalDataProvider.Quote(Key) + " = $id", null, new Dictionary<string, object> { ["$id"] = row["id"] }).Rows;
			return rows.Count.ToString(CultureInfo.CurrentCulture);
		}
	}

	/// <summary>
	/// A choice of a lookup: the chosen row's id and the text it shows.
	/// </summary>
	public class LookupValue
	{
		public LookupValue(string id, string value)
		{
			ID = id;
			Value = value;
		}

		public string ID { get; private set; }
		public string Value { get; private set; }
	}

	public enum FieldFontType
	{
		Normal,
		Bold
	}

	public enum ExtendedInfoIdPrefixes
	{
		Caption
	}

	/// <summary>
	/// The key under which a table's IExtendedInfoStore keeps an extra value of a field.
	/// </summary>
	public class ExtendedInfoId
	{
		public ExtendedInfoId(ExtendedInfoIdPrefixes prefix, string id)
		{
			Prefix = prefix;
			Id = id;
		}

		public ExtendedInfoIdPrefixes Prefix { get; private set; }
		public string Id { get; private set; }

		public override string ToString()
		{
			return Prefix + ":" + Id;
		}
	}
}

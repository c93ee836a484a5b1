using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Displays;
using MobileClient.Core.Exceptions;
using MobileClient.Data;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Model
{
	/// <summary>
	/// An application's configuration, as the records server gives it:
	/// <code>
	/// { "tables": { "accounts": { "id": "text", "name": "text", "revenue": "real", ... }, ... },
	///   "main": [ "accounts", ... ],
	///   "views": { "accounts": { "type": "List", "caption": "Accounts", "table": "accounts", ... }, ... } }
	/// </code>
	/// A table's columns are name → DataType (text, integer, real, datetime, bool, blob); every
	/// table has a text "id". "main" names the sub views of the main screen. Each view's "type"
	/// names its controller (List → Controllers.ListController); its other keys are that
	/// controller's settings, read through MobileView.Get.
	/// </summary>
	public class AppConfiguration
	{
		readonly Dictionary<string, MobileView> views;

		public string Json { get; private set; }
		public IList<TableSchema> Tables { get; private set; }
		public IList<MobileView> MainViews { get; private set; }

		AppConfiguration(string json)
		{
			Json = json;
			var root = JObject.Parse(json);
			Tables = ((JObject)root["tables"] ?? new JObject()).Properties()
				.Select(p => new TableSchema(p.Name, ((JObject)p.Value).Properties()
					.Select(c => new DataColumn(c.Name, (DataType)Enum.Parse(typeof(DataType), (string)c.Value, true))).ToList()))
				.ToList();
			views = ((JObject)root["views"] ?? new JObject()).Properties()
				.ToDictionary(p => p.Name, p => new MobileView(p.Name, (JObject)p.Value));
			MainViews = ((JArray)root["main"] ?? new JArray()).Select(name => GetView((string)name)).ToList();
		}

		public static AppConfiguration Parse(string json)
		{
			return new AppConfiguration(json);
		}

		public MobileView GetView(string name)
		{
			MobileView view;
			if (name == null || !views.TryGetValue(name, out view))
				throw new DeveloperException(string.Format("The configuration has no view '{0}'.", name));
			return view;
		}

		public TableSchema GetTable(string name)
		{
			var table = Tables.FirstOrDefault(t => t.Name == name);
			if (table == null)
				throw new DeveloperException(string.Format("The configuration has no table '{0}'.", name));
			return table;
		}
	}

	/// <summary>
	/// A configured table: its name and columns (005 columns, not in any DataTable).
	/// </summary>
	public class TableSchema
	{
		public string Name { get; private set; }
		public IList<DataColumn> Columns { get; private set; }

		public TableSchema(string name, IList<DataColumn> columns)
		{
			Name = name;
			Columns = columns;
		}

		public DataType GetColumnType(string column)
		{
			var result = Columns.FirstOrDefault(c => c.ColumnName == column);
			return result == null ? DataType.Unknown : result.DataType;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;
using MobileClient.Core;
using MobileClient.Core.Model;
using MobileClient.Data;
using Newtonsoft.Json.Linq;

namespace MobileClient.Providers
{
	/// <summary>
	/// An application's local data: one SQLite table per configured table, with a text primary
	/// key "id" and a "_state" column (a DataRowState) that queues the row's change for upload.
	/// Dates are stored as text "yyyy-MM-dd HH:mm:ss.fffffff" and read back as DateTime; bools as
	/// 0/1, read back as bool. Rows are read into 005 DataTables through LocalDataReader.
	/// </summary>
	public class LocalDataProvider
	{
		public const string StateColumn = "_state";
		const string dateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

		public IConnectionFactory ConnectionFactory { get; private set; }
		public AppConfiguration Configuration { get; private set; }

		/// <summary>
		/// Raised with a table's name after its local rows changed (saved or downloaded).
		/// </summary>
		public event EventHandler<string> Changed;

		public LocalDataProvider(IConnectionFactory connectionFactory, AppConfiguration configuration)
		{
			ConnectionFactory = connectionFactory;
			Configuration = configuration;
		}

		/// <summary>
		/// Creates the configured tables that are missing; a table that gained columns gets them.
		/// </summary>
		public void CreateTables()
		{
			using (var connection = ConnectionFactory.CreateLocalConnection())
			{
				Execute(connection, "CREATE TABLE IF NOT EXISTS _sync (key TEXT PRIMARY KEY, value TEXT)", null);
				foreach (var table in Configuration.Tables)
				{
					var columns = table.Columns.Where(c => c.ColumnName != "id").Select(c => Quote(c.ColumnName) + " " + c.DataType.ToString().ToUpperInvariant());
					Execute(connection, string.Format("CREATE TABLE IF NOT EXISTS {0} (id TEXT PRIMARY KEY, {1}{2} INTEGER NOT NULL DEFAULT {3})",
						Quote(table.Name), string.Concat(columns.Select(c => c + ", ")), StateColumn, (int)DataRowState.Unchanged), null);
					var existing = new HashSet<string>();
					using (var reader = Query(connection, "SELECT name FROM pragma_table_info($table)", new Dictionary<string, object> { ["$table"] = table.Name }))
						while (reader.Read())
							existing.Add((string)reader[0]);
					foreach (var column in table.Columns.Where(c => !existing.Contains(c.ColumnName)))
						Execute(connection, string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", Quote(table.Name), Quote(column.ColumnName), column.DataType.ToString().ToUpperInvariant()), null);
				}
			}
		}

		/// <summary>
		/// Whether the application's data has been downloaded once.
		/// </summary>
		public bool HasData
		{
			get
			{
				using (var connection = ConnectionFactory.CreateLocalConnection())
				using (var reader = Query(connection, "SELECT value FROM _sync WHERE key = 'downloaded'", null))
					return reader.Read();
			}
		}

		/// <summary>
		/// The rows of a configured table that are not deleted, with its configured columns.
		/// where and orderBy are SQL over the table's columns; values go in parameters ($name).
		/// With a groupGenerator the table's Groups hold its rows' groups.
		/// </summary>
		public DataTable LoadTable(string table, string where = null, string orderBy = null, IDictionary<string, object> parameters = null, IDataGroupGenerator groupGenerator = null)
		{
			var schema = Configuration.GetTable(table);
			var sql = string.Format("SELECT {0} FROM {1} WHERE {2} <> {3}{4}{5}",
				string.Join(", ", schema.Columns.Select(c => Quote(c.ColumnName))), Quote(table), StateColumn, (int)DataRowState.Deleted,
				where == null ? "" : " AND (" + where + ")", orderBy == null ? "" : " ORDER BY " + orderBy);
			return Load(table, sql, parameters, groupGenerator);
		}

		/// <summary>
		/// Reads the rows of any query into a DataTable of that name.
		/// </summary>
		public DataTable Load(string tableName, string sql, IDictionary<string, object> parameters = null, IDataGroupGenerator groupGenerator = null)
		{
			var table = new DataTable(tableName);
			using (var connection = ConnectionFactory.CreateLocalConnection())
			using (var reader = Query(connection, sql, parameters))
				table.Load(reader, true, groupGenerator, null);
			return table;
		}

		/// <summary>
		/// Opens a reader over a query on the connection; values go in parameters ($name).
		/// </summary>
		public static LocalDataReader Query(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
		{
			var command = CreateCommand(connection, sql, parameters);
			return new LocalDataReader(command, command.ExecuteReader());
		}

		/// <summary>
		/// Writes the added, changed and deleted rows of a table loaded by LoadTable and queues them
		/// for upload; the rows then count as unchanged. An added row without id gets a new one.
		/// </summary>
		public void SaveChanges(DataTable table)
		{
			var schema = Configuration.GetTable(table.TableName);
			var columns = schema.Columns.Where(c => table.Columns.Contains(c.ColumnName)).ToList();
			var added = table.Rows.GetAddedRows();
			var modified = table.Rows.GetModifiedRows();
			var deleted = table.Rows.GetDeletedRows();

			using (var connection = ConnectionFactory.CreateLocalConnection())
			using (var transaction = connection.BeginTransaction())
			{
				foreach (var row in added)
				{
					if (row["id"] == null)
						row["id"] = Guid.NewGuid().ToString("N");
					Execute(connection, string.Format("INSERT INTO {0} ({1}, {2}) VALUES ({3}, {4})", Quote(schema.Name),
						string.Join(", ", columns.Select(c => Quote(c.ColumnName))), StateColumn,
						string.Join(", ", columns.Select((c, i) => "$p" + i)), (int)DataRowState.Added), GetParameters(row, columns));
				}
				foreach (var row in modified)
				{
					var parameters = GetParameters(row, columns);
					parameters["$id"] = row["id"];
					Execute(connection, string.Format("UPDATE {0} SET {1}, {2} = CASE {2} WHEN {3} THEN {3} ELSE {4} END WHERE id = $id", Quote(schema.Name),
						string.Join(", ", columns.Select((c, i) => Quote(c.ColumnName) + " = $p" + i)), StateColumn,
						(int)DataRowState.Added, (int)DataRowState.Modified), parameters);
				}
				foreach (var row in deleted)
				{
					var parameters = new Dictionary<string, object> { ["$id"] = row["id"] };
					// A row added here and never uploaded is simply dropped.
					Execute(connection, string.Format("DELETE FROM {0} WHERE id = $id AND {1} = {2}", Quote(schema.Name), StateColumn, (int)DataRowState.Added), parameters);
					Execute(connection, string.Format("UPDATE {0} SET {1} = {2} WHERE id = $id", Quote(schema.Name), StateColumn, (int)DataRowState.Deleted), parameters);
				}
				transaction.Commit();
			}

			foreach (var row in added.Concat(modified).Concat(deleted))
				table.Rows.SetChangesApplied(row);
			Changed?.Invoke(this, schema.Name);
		}

		/// <summary>
		/// The table's rows queued for upload: added or changed rows as JSON objects, and the ids of
		/// deleted rows.
		/// </summary>
		public void GetChanges(TableSchema table, out JArray rows, out JArray deleted)
		{
			rows = new JArray();
			deleted = new JArray();
			using (var connection = ConnectionFactory.CreateLocalConnection())
			using (var reader = Query(connection, string.Format("SELECT {0}, {1} FROM {2} WHERE {1} <> {3}",
				string.Join(", ", table.Columns.Select(c => Quote(c.ColumnName))), StateColumn, Quote(table.Name), (int)DataRowState.Unchanged), null))
			{
				while (reader.Read())
				{
					if ((long)reader[table.Columns.Count] == (int)DataRowState.Deleted)
					{
						deleted.Add(reader[reader.GetFieldIndex("id")]);
						continue;
					}
					var row = new JObject();
					for (int i = 0; i < table.Columns.Count; i++)
						row[table.Columns[i].ColumnName] = reader[i] == null ? JValue.CreateNull() : JToken.FromObject(reader[i]);
					rows.Add(row);
				}
			}
		}

		/// <summary>
		/// Marks the uploaded rows as unchanged and forgets the uploaded deletions.
		/// </summary>
		public void AcceptChanges(TableSchema table, IEnumerable<string> ids)
		{
			using (var connection = ConnectionFactory.CreateLocalConnection())
			using (var transaction = connection.BeginTransaction())
			{
				foreach (var id in ids)
				{
					var parameters = new Dictionary<string, object> { ["$id"] = id };
					Execute(connection, string.Format("DELETE FROM {0} WHERE id = $id AND {1} = {2}", Quote(table.Name), StateColumn, (int)DataRowState.Deleted), parameters);
					Execute(connection, string.Format("UPDATE {0} SET {1} = {2} WHERE id = $id", Quote(table.Name), StateColumn, (int)DataRowState.Unchanged), parameters);
				}
				transaction.Commit();
			}
		}

		/// <summary>
		/// Replaces the table's unchanged rows with the server's; rows with a change queued for
		/// upload keep the local version.
		/// </summary>
		public void ReplaceRows(TableSchema table, JArray rows)
		{
			using (var connection = ConnectionFactory.CreateLocalConnection())
			using (var transaction = connection.BeginTransaction())
			{
				Execute(connection, string.Format("DELETE FROM {0} WHERE {1} = {2}", Quote(table.Name), StateColumn, (int)DataRowState.Unchanged), null);
				var sql = string.Format("INSERT OR IGNORE INTO {0} ({1}) VALUES ({2})", Quote(table.Name),
					string.Join(", ", table.Columns.Select(c => Quote(c.ColumnName))), string.Join(", ", table.Columns.Select((c, i) => "$p" + i)));
				foreach (JObject row in rows)
					Execute(connection, sql, table.Columns.Select((c, i) => new { Key = "$p" + i, Value = FromJson(row[c.ColumnName], c.DataType) }).ToDictionary(p => p.Key, p => p.Value));
				Execute(connection, "INSERT OR REPLACE INTO _sync (key, value) VALUES ('downloaded', $time)", new Dictionary<string, object> { ["$time"] = DateTime.UtcNow });
				transaction.Commit();
			}
			Changed?.Invoke(this, table.Name);
		}

		/// <summary>
		/// Rebuilds every index of the local data.
		/// </summary>
		public void RecreateIndices()
		{
			using (var connection = ConnectionFactory.CreateLocalConnection())
				Execute(connection, "REINDEX", null);
		}

		public static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// The value as stored: dates as text, bools as 0/1, null as NULL.
		/// </summary>
		public static object ToDb(object value)
		{
			if (value == null)
				return DBNull.Value;
			if (value is DateTime)
				return ((DateTime)value).ToString(dateFormat, CultureInfo.InvariantCulture);
			if (value is bool)
				return (bool)value ? 1 : 0;
			return value;
		}

		static object FromJson(JToken token, DataType type)
		{
			if (token == null || token.Type == JTokenType.Null)
				return DBNull.Value;
			switch (type)
			{
				case DataType.DateTime:
					return ToDb(token.Type == JTokenType.Date ? (DateTime)token : DateTime.Parse((string)token, CultureInfo.InvariantCulture));
				case DataType.Bool:
					return ToDb((bool)token);
				case DataType.Integer:
					return (long)token;
				case DataType.Real:
					return (double)token;
				case DataType.Blob:
					return Convert.FromBase64String((string)token);
				default:
					return token.Type == JTokenType.Date ? ToDb((DateTime)token) : (string)token;
			}
		}

		static Dictionary<string, object> GetParameters(DataRow row, IList<DataColumn> columns)
		{
			return columns.Select((c, i) => new { Key = "$p" + i, Value = row[c.ColumnName] }).ToDictionary(p => p.Key, p => p.Value);
		}

		static SqliteCommand CreateCommand(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
		{
			var command = connection.CreateCommand();
			command.CommandText = sql;
			if (parameters != null)
				foreach (var parameter in parameters)
					command.Parameters.AddWithValue(parameter.Key, ToDb(parameter.Value));
			return command;
		}

		static void Execute(SqliteConnection connection, string sql, IDictionary<string, object> parameters)
		{
			using (var command = CreateCommand(connection, sql, parameters))
				command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// 005's IDataReader over a SQLite query. A column's type is its declared type (TEXT,
	/// INTEGER, REAL, DATETIME, BOOL, BLOB), or else the type of the value read.
	/// </summary>
	public class LocalDataReader : IDataReader
	{
		readonly SqliteCommand command;
		readonly SqliteDataReader reader;

		public LocalDataReader(SqliteCommand command, SqliteDataReader reader)
		{
			this.command = command;
			this.reader = reader;
		}

		public object this[int index]
		{
			get
			{
				if (reader.IsDBNull(index))
					return null;
				var value = reader.GetValue(index);
				switch (GetFieldType(index))
				{
					case DataType.DateTime:
						return DataConverter2.ToDateTime(value);
					case DataType.Bool:
						return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
					case DataType.Real:
						return Convert.ToDouble(value, CultureInfo.InvariantCulture);
					default:
						return value;
				}
			}
		}

		public int FieldCount
		{
			get { return reader.FieldCount; }
		}

		public bool Read()
		{
			return reader.Read();
		}

		public string GetFieldName(int index)
		{
			return reader.GetName(index);
		}

		public DataType GetFieldType(int index)
		{
			switch (reader.GetDataTypeName(index).ToUpperInvariant())
			{
				case "TEXT": return DataType.Text;
				case "INTEGER": return DataType.Integer;
				case "REAL": return DataType.Real;
				case "DATETIME": return DataType.DateTime;
				case "BOOL": return DataType.Bool;
				case "BLOB": return DataType.Blob;
				default: return DataType.Unknown;
			}
		}

		public int GetFieldIndex(string name)
		{
			return reader.GetOrdinal(name);
		}

		public bool HasField(string name)
		{
			for (int i = 0; i < reader.FieldCount; i++)
				if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		public void Dispose()
		{
			reader.Dispose();
			command.Dispose();
		}
	}

	/// <summary>
	/// Opens connections to one SQLite file (unpooled, so the file can be deleted once closed).
	/// </summary>
	public class ConnectionFactory : IConnectionFactory
	{
		public string FilePath { get; private set; }

		public ConnectionFactory(string filePath)
		{
			FilePath = filePath;
		}

		public SqliteConnection CreateLocalConnection()
		{
			var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, Pooling = false }.ToString());
			connection.Open();
			return connection;
		}
	}
}

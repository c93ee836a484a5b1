using System;
using Microsoft.Data.Sqlite;

namespace MobileClient.Core
{
	/// <summary>
	/// The app's own settings, kept in its local database.
	/// </summary>
	public class AppSettings
	{
		public bool AppOverview { get; set; }

		/// <summary>The user type the records server gave at the last sign-in.</summary>
		public UserTypes UserType { get; set; }

		internal const string CreateTableSql = "CREATE TABLE IF NOT EXISTS settings (key TEXT PRIMARY KEY, value TEXT)";

		public static AppSettings Load(SqliteConnection connection)
		{
			var settings = new AppSettings();
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT key, value FROM settings";
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (reader.GetString(0) == "appoverview")
							settings.AppOverview = reader.GetString(1) == "1";
						else if (reader.GetString(0) == "usertype")
							settings.UserType = (UserTypes)Enum.Parse(typeof(UserTypes), reader.GetString(1));
					}
				}
			}
			return settings;
		}

		public void Save(SqliteConnection connection)
		{
			Save(connection, "appoverview", AppOverview ? "1" : "0");
			Save(connection, "usertype", UserType.ToString());
		}

		static void Save(SqliteConnection connection, string key, string value)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "INSERT OR REPLACE INTO settings (key, value) VALUES ($key, $value)";
				command.Parameters.AddWithValue("$key", key);
				command.Parameters.AddWithValue("$value", value);
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>
	/// Opens connections to a local database file.
	/// </summary>
	public interface IConnectionFactory
	{
		/// <summary>An open connection; the caller disposes it.</summary>
		SqliteConnection CreateLocalConnection();
	}
}

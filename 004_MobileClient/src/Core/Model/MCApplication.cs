using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace MobileClient
{
	/// <summary>
	/// An entry of the application list: an application on the records server, signed in with
	/// product key, user name and password. The entries are kept in the app's local database.
	/// </summary>
	public class MCApplication
	{
		public string ID { get; private set; }
		/// <summary>The product key until the first sign-in, then the name the server gives.</summary>
		public string Name { get; set; }
		public string ProductKey { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool AutoLogin { get; set; }

		public MCApplication()
		{
			ID = Guid.NewGuid().ToString("N");
		}

		internal const string CreateTableSql = "CREATE TABLE IF NOT EXISTS applications (id TEXT PRIMARY KEY, name TEXT, productkey TEXT, username TEXT, password TEXT, autologin INTEGER, position INTEGER)";

		/// <summary>
		/// The stored applications, in the order they were added.
		/// </summary>
		public static List<MCApplication> LoadAll(SqliteConnection connection)
		{
			var result = new List<MCApplication>();
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "SELECT id, name, productkey, username, password, autologin FROM applications ORDER BY position";
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new MCApplication
						{
							ID = reader.GetString(0),
							Name = reader.IsDBNull(1) ? null : reader.GetString(1),
							ProductKey = reader.IsDBNull(2) ? null : reader.GetString(2),
							Username = reader.IsDBNull(3) ? null : reader.GetString(3),
							Password = reader.IsDBNull(4) ? null : reader.GetString(4),
							AutoLogin = reader.GetInt64(5) != 0,
						});
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Adds the application, or updates it where it is already stored.
		/// </summary>
		public void Save(SqliteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "INSERT INTO applications (id, name, productkey, username, password, autologin, position) " +
					"VALUES ($id, $name, $key, $user, $password, $autologin, (SELECT IFNULL(MAX(position), 0) + 1 FROM applications)) " +
					"ON CONFLICT (id) DO UPDATE SET name = $name, productkey = $key, username = $user, password = $password, autologin = $autologin";
				command.Parameters.AddWithValue("$id", ID);
				command.Parameters.AddWithValue("$name", (object)Name ?? DBNull.Value);
				command.Parameters.AddWithValue("$key", (object)ProductKey ?? DBNull.Value);
				command.Parameters.AddWithValue("$user", (object)Username ?? DBNull.Value);
				command.Parameters.AddWithValue("$password", (object)Password ?? DBNull.Value);
				command.Parameters.AddWithValue("$autologin", AutoLogin ? 1 : 0);
				command.ExecuteNonQuery();
			}
		}

		public void Delete(SqliteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "DELETE FROM applications WHERE id = $id";
				command.Parameters.AddWithValue("$id", ID);
				command.ExecuteNonQuery();
			}
		}
	}
}

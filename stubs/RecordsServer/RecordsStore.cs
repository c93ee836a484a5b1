// Stand-in for the records server's storage: one application's configuration and tables, read
// from a data folder and changed in memory (uploads are served on the next download; the folder
// is never written).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RecordsServer
{
    /// <summary>
    /// The data folder holds application.json ({productKey, name, users: [{name, password, type}]}),
    /// configuration.json (sent as it is), tables/NAME.json (an array of rows with an "id") and
    /// files/ (documents, each named by its id and an extension).
    /// </summary>
    public class RecordsStore
    {
        private readonly JObject _application;
        private readonly string _filesFolder;
        private readonly Dictionary<string, List<JObject>> _tables = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();

        public string Configuration { get; }

        public List<JObject> BugReports { get; } = new List<JObject>();

        public RecordsStore(string folder)
        {
            _application = JObject.Parse(File.ReadAllText(Path.Combine(folder, "application.json")));
            Configuration = File.ReadAllText(Path.Combine(folder, "configuration.json"));
            _filesFolder = Path.Combine(folder, "files");
            foreach (var table in ((JObject)JObject.Parse(Configuration)["tables"]).Properties())
            {
                var file = Path.Combine(folder, "tables", table.Name + ".json");
                _tables[table.Name] = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)).Cast<JObject>().ToList() : new List<JObject>();
            }
        }

        /// <summary>
        /// The sign-in answer {token, application, userType}, or null with the reason.
        /// </summary>
        public JObject SignIn(string productKey, string userName, string password, out string refusal)
        {
            refusal = null;
            if ((string)_application["productKey"] != productKey)
            {
                refusal = "Unknown product key.";
                return null;
            }

            var user = _application["users"].FirstOrDefault(u => string.Equals((string)u["name"], userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["password"] != password)
            {
                refusal = "Wrong user name or password.";
                return null;
            }

            var token = Guid.NewGuid().ToString("N");
            lock (_tokens)
            {
                _tokens[token] = (string)user["name"];
            }
            return new JObject { ["token"] = token, ["application"] = _application["name"], ["userType"] = user["type"] ?? "User" };
        }

        /// <summary>
        /// The user a token belongs to, or null.
        /// </summary>
        public string GetUser(string token)
        {
            lock (_tokens)
            {
                return token != null && _tokens.TryGetValue(token, out var user) ? user : null;
            }
        }

        public bool HasTable(string table)
        {
            return _tables.ContainsKey(table);
        }

        public JArray GetRows(string table)
        {
            lock (_tables)
            {
                return new JArray(_tables[table].Select(r => r.DeepClone()));
            }
        }

        /// <summary>
        /// Takes uploaded rows (replacing the row of the same id, or added) and deletions by id.
        /// </summary>
        public void Apply(string table, JArray rows, JArray deleted)
        {
            lock (_tables)
            {
                var list = _tables[table];
                foreach (JObject row in rows ?? new JArray())
                {
                    var index = list.FindIndex(r => (string)r["id"] == (string)row["id"]);
                    if (index < 0)
                    {
                        list.Add(row);
                    }
                    else
                    {
                        list[index] = row;
                    }
                }

                foreach (var id in deleted ?? new JArray())
                {
                    list.RemoveAll(r => (string)r["id"] == (string)id);
                }
            }
        }

        /// <summary>
        /// The path of the document with this id, or null.
        /// </summary>
        public string FindFile(string id)
        {
            return Directory.Exists(_filesFolder)
                ? Directory.GetFiles(_filesFolder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id)
                : null;
        }

        public void AddBugReport(JObject report)
        {
            lock (BugReports)
            {
                BugReports.Add(report);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.ViewModels;
using MobileClient.Data;
using MobileClient.Providers;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// Searches the text in the lists the view's "views" names, in each list's "search" columns
	/// (or its title), and opens a found row in its list's detail view.
	/// </summary>
	public class SuperSearchController : Controller
	{
		List<SuperSearchGroup> groups = new List<SuperSearchGroup>();

		public SuperSearchController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			RowSelectedCommand = new Command<DataRow>(row =>
			{
				var group = groups.FirstOrDefault(g => g.Items.Contains(row));
				var detail = group == null ? null : group.View.Get<string>("detail");
				if (detail != null)
					ActionHandler.ShowController(new DetailController(AppManager, AppManager.Configuration.GetView(detail), row, false));
			});
		}

		/// <summary>Opens a row of the last search's groups.</summary>
		public Command RowSelectedCommand { get; private set; }

		/// <summary>
		/// One group for each list with rows that hold the text, in the order of "views".
		/// </summary>
		public List<SuperSearchGroup> Search(string text)
		{
			groups = new List<SuperSearchGroup>();
			foreach (var name in View.Get("views", new List<string>()))
			{
				var view = AppManager.Configuration.GetView(name);
				var title = view.Get<string>("title");
				var columns = view.Get("search", title == null ? new List<string>() : new List<string> { title });
				if (columns.Count == 0)
					continue;
				var rows = AppManager.Data.LoadTable(view.Get<string>("table"), string.Join(" OR ", columns.Select(c => LocalDataProvider.Quote(c) + " LIKE $text")),
					view.Get<string>("order"), new Dictionary<string, object> { ["$text"] = "%" + text + "%" }).Rows.ToList();
				if (rows.Count > 0)
					groups.Add(new SuperSearchGroup(view, rows));
			}
			return groups;
		}
	}
}

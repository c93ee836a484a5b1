using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A grid of other views' screens (lists, charts, tiles). The view's settings: "columns" and
	/// "rowsPerPage" (the grid's cells on a screen), "containers" ({ "name", "column", "row",
	/// "width", "height" }, 1-based cells) and "parts" ({ "view", "container" }).
	/// </summary>
	public class DashboardController : Controller
	{
		public DashboardController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
		}

		public int GetColumnCount()
		{
			return View.Get("columns", 1);
		}

		public int RowsPerPage
		{
			get { return View.Get("rowsPerPage", 1); }
		}

		public IEnumerable<DashboardContainerField> GetDashboardContainerFields2()
		{
			return View.Get("containers", new JArray()).Cast<JObject>().Select(c => new DashboardContainerField
			{
				FieldName = (string)c["name"],
				Column = (int?)c["column"] ?? 1,
				Row = (int?)c["row"] ?? 1,
				Width = (int?)c["width"] ?? 1,
				Height = (int?)c["height"] ?? 1,
			}).ToList();
		}

		public IEnumerable<DashboardViewField> GetDashboardViewFields()
		{
			return View.Get("parts", new JArray()).Cast<JObject>()
				.Select(p => new DashboardViewField(this, (string)p["view"], (string)p["container"])).ToList();
		}
	}
}

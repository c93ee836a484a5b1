using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using MobileClient.Data;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A chart of a table: one value per label, the sum of the "value" column over the rows with
	/// that "label" column's text. The view's settings: "table", "label", "value", "chartType"
	/// (a ChartTypes name), "legend", "detail" (the view a row opens in).
	/// </summary>
	public class ChartController : Controller
	{
		public enum ChartTypes
		{
			ColumnChart,
			BarChart,
			PieChart,
			DoughnutChart,
			BubbleChart,
			MapChart,
			FunnelChart
		}

		IList<ChartRowViewModel> chartDataSource;

		public ChartController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			ChartType = view.Get("chartType", ChartTypes.ColumnChart);
			ShowLegend = view.Get("legend", false);
			RowSelectedCommand = new Command<DataRow>(row =>
			{
				var detail = View.Get<string>("detail");
				if (detail != null)
					ActionHandler.ShowController(new DetailController(AppManager, AppManager.Configuration.GetView(detail), row, false));
			});
			LoadData();
			appManager.Data.Changed += (s, name) =>
			{
				if (name == View.Get<string>("table"))
					LoadData();
			};
		}

		public ChartTypes ChartType { get; private set; }
		public bool ShowLegend { get; private set; }

		/// <summary>One row per label, in the labels' order.</summary>
		public IList<ChartRowViewModel> ChartDataSource
		{
			get { return chartDataSource; }
			private set { SetProperty(ref chartDataSource, value); }
		}

		/// <summary>Opens a label's first row in the detail view.</summary>
		public Command RowSelectedCommand { get; private set; }

		void LoadData()
		{
			var label = Field.Create(AppManager, View.Get<string>("label"));
			var value = View.Get<string>("value");
			ChartDataSource = AppManager.Data.LoadTable(View.Get<string>("table")).Rows
				.GroupBy(row => label.GetDisplayText(row))
				.OrderBy(group => group.Key, StringComparer.CurrentCulture)
				.Select(group => new ChartRowViewModel(group.Key, group.Sum(row => row[value] == null ? 0 : Convert.ToDouble(row[value], CultureInfo.InvariantCulture)), group.First()))
				.ToList();
		}
	}
}

using MobileClient.Data;

namespace MobileClient.Core.ViewModels
{
	/// <summary>
	/// A label of a chart with its value; GetRow gives the label's first row.
	/// </summary>
	public class ChartRowViewModel
	{
		readonly DataRow row;

		public ChartRowViewModel(string label, double value, DataRow row)
		{
			Label = label;
			Value = value;
			this.row = row;
		}

		public string Label { get; private set; }
		public double Value { get; private set; }

		public DataRow GetRow()
		{
			return row;
		}
	}
}

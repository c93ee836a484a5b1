using MobileClient.Core.Fields;
using MobileClient.Data;

namespace MobileClient.Core.ViewModels
{
	/// <summary>
	/// A row of a calendar list: header (Title), content (Subtitle) and date texts.
	/// </summary>
	public class CalendarItemViewModel : ListItemViewModel
	{
		readonly Field dateField;

		public CalendarItemViewModel(DataRow row, Field headerField, Field contentField, Field dateField)
			: base(row, headerField, contentField)
		{
			this.dateField = dateField;
		}

		public string Date
		{
			get { return GetText(dateField); }
		}

		protected override void OnRowChanged()
		{
			base.OnRowChanged();
			OnPropertyChanged(nameof(Date));
		}
	}
}

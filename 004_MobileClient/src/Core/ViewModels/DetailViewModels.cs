using System.Collections.Generic;
using System.ComponentModel;
using MobileClient.Core.Fields;
using MobileClient.Data;

namespace MobileClient.Core.ViewModels
{
	/// <summary>
	/// A record's fields as the detail shows them: the header's, the fields shown (those with a
	/// value, and sub views) and the fields edited.
	/// </summary>
	public class DetailRowViewModel
	{
		public DetailRowViewModel(IList<DetailFieldViewModel> headerFields, IList<DetailFieldViewModel> contentFields, IList<DetailFieldViewModel> editFields)
		{
			HeaderFields = headerFields;
			ContentFields = contentFields;
			EditFields = editFields;
		}

		public IList<DetailFieldViewModel> HeaderFields { get; private set; }
		public IList<DetailFieldViewModel> ContentFields { get; private set; }
		public IList<DetailFieldViewModel> EditFields { get; private set; }
	}

	/// <summary>
	/// A field with its text for the row.
	/// </summary>
	public class DetailFieldViewModel : INotifyPropertyChanged
	{
		string displayText;

		public event PropertyChangedEventHandler PropertyChanged;

		public DetailFieldViewModel(Field field, DataRow row)
		{
			Field = field;
			DisplayText = field.GetDisplayText(row);
		}

		public Field Field { get; private set; }

		public string Caption
		{
			get { return Field.Caption; }
		}

		public int Group
		{
			get { return Field.Group; }
		}

		public string DisplayText
		{
			get { return displayText; }
			private set
			{
				displayText = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayText)));
			}
		}
	}
}

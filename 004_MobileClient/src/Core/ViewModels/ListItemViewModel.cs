using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MobileClient.Core.Fields;
using MobileClient.Data;

namespace MobileClient.Core.ViewModels
{
	/// <summary>
	/// A row of a list: its title and subtitle fields' texts, which follow the row's changes.
	/// </summary>
	public class ListItemViewModel : INotifyPropertyChanged
	{
		readonly Field titleField;
		readonly Field subtitleField;

		public event PropertyChangedEventHandler PropertyChanged;

		public ListItemViewModel(DataRow row, Field titleField, Field subtitleField)
		{
			this.row = row;
			this.titleField = titleField;
			this.subtitleField = subtitleField;
			row.PropertyChanged += (s, e) => OnRowChanged();
		}

		public DataRow row { get; private set; }

		public string Title
		{
			get { return GetText(titleField); }
		}

		public string Subtitle
		{
			get { return GetText(subtitleField); }
		}

		protected string GetText(Field field)
		{
			return field != null && field.HasDisplayText(row) ? field.GetDisplayText(row) : null;
		}

		protected virtual void OnRowChanged()
		{
			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(Subtitle));
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// A row of a list with a front part before the title and subtitle; the widths are the two
	/// parts' shares of the row.
	/// </summary>
	public class ThreePartListItemViewModel : ListItemViewModel
	{
		readonly Field frontField;

		public ThreePartListItemViewModel(DataRow row, Field frontField, Field titleField, Field subtitleField, object frontBackgroundColor, object frontFontColor)
			: base(row, titleField, subtitleField)
		{
			this.frontField = frontField;
			FrontTitleBackgroundColor = frontBackgroundColor;
			FrontTitleFontColor = frontFontColor;
		}

		public string FrontTitle
		{
			get { return GetText(frontField); }
		}

		public double FrontWidth
		{
			get { return 1; }
		}

		public double BackWidth
		{
			get { return 3; }
		}

		public object FrontTitleBackgroundColor { get; private set; }
		public object FrontTitleFontColor { get; private set; }

		protected override void OnRowChanged()
		{
			base.OnRowChanged();
			OnPropertyChanged(nameof(FrontTitle));
		}
	}

	/// <summary>
	/// A section of a list: its name (the rows' section value) and its items.
	/// </summary>
	public class ListSectionViewModel
	{
		public ListSectionViewModel(string name, IList<ListItemViewModel> items)
		{
			Name = name;
			Items = items;
		}

		public string Name { get; private set; }
		public IList<ListItemViewModel> Items { get; private set; }
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using MobileClient.Core.Displays;
using MobileClient.Data;

namespace MobileClient.Core.ViewModels
{
	/// <summary>
	/// The rows a search found in one list, with the list's caption.
	/// </summary>
	public class SuperSearchGroup
	{
		internal SuperSearchGroup(MobileView view, IList<DataRow> items)
		{
			View = view;
			Items = items;
		}

		internal MobileView View { get; private set; }

		public string Caption
		{
			get { return View.Caption; }
		}

		public IList<DataRow> Items { get; private set; }

		/// <summary>The row's value of its list's "title" column.</summary>
		public string GetTitle(DataRow row)
		{
			var title = View.Get<string>("title");
			return title == null ? null : Convert.ToString(row[title], CultureInfo.CurrentCulture);
		}
	}
}

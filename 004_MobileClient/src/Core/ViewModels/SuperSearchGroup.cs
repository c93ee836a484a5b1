using System.Collections.Generic;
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
	}
}

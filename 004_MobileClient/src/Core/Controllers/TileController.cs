using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Controllers.Layout;
using MobileClient.Core.Displays;
using MobileClient.Core.Fields;
using MobileClient.Core.ViewModels;
using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A dashboard tile: lines of text on a coloured card; a tap opens its view. The view's
	/// settings: "items" ({ "text" } or { "count": table, the number of its rows }, each with
	/// "size", "bold", "color"), "color" (the card's), "view" (opened by a tap). Each item keeps
	/// its Field, by which LayoutManager places it.
	/// </summary>
	public class TileController : Controller
	{
		readonly IList<JObject> items;
		readonly IList<Field> fields;
		IList<TileGridViewModel> tilesDatasource;

		public TileController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			LayoutManager = new LayoutManager();
			items = view.Get("items", new JArray()).Cast<JObject>().ToList();
			fields = items.Select((item, i) => Field.Create(appManager, item, i)).ToList();
			var color = view.Get<string>("color");
			BackColor = color == null ? null : ApplicationManager.OSManager.GetColor(color);
			ClickedCommand = new Command(() => ActionHandler.ShowController(AppManager.CreateController(View.Get<string>("view"))), () => View.Get<string>("view") != null);
			LoadData();
			appManager.Data.Changed += (s, name) => LoadData();
		}

		public LayoutManager LayoutManager { get; private set; }

		/// <summary>The platform's colour of the card, or null.</summary>
		public object BackColor { get; private set; }

		public IList<TileGridViewModel> TilesDatasource
		{
			get { return tilesDatasource; }
			private set { SetProperty(ref tilesDatasource, value); }
		}

		/// <summary>Opens the tile's view, when it has one.</summary>
		public Command ClickedCommand { get; private set; }

		void LoadData()
		{
			TilesDatasource = items.Select((item, i) =>
			{
				var count = (string)item["count"];
				var color = (string)item["color"];
				return new TileGridViewModel
				{
					ModelType = TileGridViewModelType.Text,
					Text = count == null ? (string)item["text"] : AppManager.Data.LoadTable(count).Rows.Count.ToString(),
					TextColor = color == null ? null : ApplicationManager.OSManager.GetColor(color),
					FontSize = (float?)item["size"] ?? 14,
					FontType = (bool?)item["bold"] ?? false ? FieldFontType.Bold : FieldFontType.Normal,
					Field = fields[i],
				};
			}).ToList();
		}
	}
}

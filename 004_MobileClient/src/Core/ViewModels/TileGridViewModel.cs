using MobileClient.Core.Fields;

namespace MobileClient.Core.ViewModels
{
	public enum TileGridViewModelType
	{
		Text,
		Image
	}

	/// <summary>
	/// One part of a tile, a text or an image; Field is the Field the tile's layout places it by.
	/// </summary>
	public class TileGridViewModel
	{
		public TileGridViewModelType ModelType { get; set; }
		public string Text { get; set; }
		/// <summary>The platform's colour of the text, or null.</summary>
		public object TextColor { get; set; }
		public float FontSize { get; set; }
		public FieldFontType FontType { get; set; }
		/// <summary>The platform's image.</summary>
		public object Image { get; set; }
		public object Field { get; set; }
	}
}

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MobileClient.Android
{
	/// <summary>
	/// A glyph of the app's icon font as a drawable: the glyph, its colour and its size in pixels.
	/// </summary>
	public class IconDrawable : Drawable
	{
		public IconDrawable(Context context, string glyph)
		{
			Glyph = glyph;
			Color = Color.White;
			TextSize = 24f * context.Resources.DisplayMetrics.Density;
		}

		public string Glyph { get; private set; }

		public Color Color { get; set; }

		public float TextSize { get; set; }
	}

	/// <summary>
	/// A glyph of the app's second icon font.
	/// </summary>
	public class IconDrawable2 : IconDrawable
	{
		public IconDrawable2(Context context, string glyph)
			: base(context, glyph)
		{
		}
	}
}

using Android.Graphics;

namespace MobileClient.Android
{
	/// <summary>
	/// Turns the configuration's colours (#RRGGBB or #AARRGGBB) into Android colours.
	/// </summary>
	public static class ColorManager
	{
		public static object GetColor(string colorString)
		{
			if (string.IsNullOrEmpty(colorString))
				return null;
			return Color.ParseColor(colorString);
		}
	}
}

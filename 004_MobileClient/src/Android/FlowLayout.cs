using Android.Content;
using Android.Views;

namespace MobileClient.Android
{
	/// <summary>
	/// Places its children side by side and starts a new row when the next one does not fit.
	/// </summary>
	public class FlowLayout : ViewGroup
	{
		public FlowLayout(Context context) : base(context)
		{
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			int x = 0, y = 0, rowHeight = 0;
			for (int i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (x > 0 && x + child.MeasuredWidth > right - left)
				{
					x = 0;
					y += rowHeight;
					rowHeight = 0;
				}
				child.Left = x;
				child.Top = y;
				child.Width = child.MeasuredWidth;
				child.Height = child.MeasuredHeight;
				x += child.MeasuredWidth;
				rowHeight = System.Math.Max(rowHeight, child.MeasuredHeight);
			}
		}
	}
}

/*
 * A FrameLayout that limits its measured width to 600 dip, converted to pixels by display density.
 * Narrower width specs and every height spec pass through unchanged.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace MobileClient.Android
{
	public class JumpListLayout : FrameLayout
	{
		public JumpListLayout (Context context, IAttributeSet attrs) : base(context,attrs)
		{
			Initialize ();
		}

		public JumpListLayout (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initialize ();
		}

		private	void Initialize ()
		{

		}		

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			int maxWidthInPx = (int)(this.Resources.DisplayMetrics.Density * 600); // 600 dip = full hd landscape width. This is the maximum usefull width for now.

			// Only the size is lowered and the original mode is kept. For example, at density 1.5
			// the limit is 900 px, so a 1080 px spec becomes 900 px with the same mode.
			if (MeasureSpec.GetSize (widthMeasureSpec) > maxWidthInPx)
			{
				MeasureSpecMode mode = MeasureSpec.GetMode (widthMeasureSpec);
				widthMeasureSpec = MeasureSpec.MakeMeasureSpec (maxWidthInPx, mode);
			}

			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
		}
	}
}

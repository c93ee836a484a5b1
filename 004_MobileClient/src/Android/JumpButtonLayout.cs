/*
 * A FrameLayout that measures its children against the incoming width spec for both dimensions, so
 * its height follows the width constraint.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

namespace MobileClient.Android
{
	public class JumpButtonLayout : FrameLayout
	{
		public JumpButtonLayout (Context context, IAttributeSet attrs)
			: base (context, attrs)
		{
			this.Initialize ();
		}

		public JumpButtonLayout (Context context, IAttributeSet attrs, int defStyle)
			: base (context, attrs, defStyle)
		{
			this.Initialize ();
		}

		private void Initialize ()
		{
			
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			// The width spec is passed in place of the height spec. For example, an exact width of
			// 200 px makes the height measured against an exact 200 px as well.
			base.OnMeasure (widthMeasureSpec, widthMeasureSpec);
		}
	}
}

/*
 * A tab button that inflates its own layout, holding a caption text view and a selection marker.
 * Caption stores text in upper case. Selected maps to the marker's visibility. A click on the text
 * raises TabSelected. OnMeasure widens the button when its width spec is narrower than the text.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MobileClient.Android
{
	public class TabBarButton : FrameLayout
	{
		TextView textView;
		View marker;

		/// <summary>
		/// After the base measure, a width spec smaller than the text's measured width is replaced
		/// by the text width. For example, an 80 px spec with 120 px text gives 120 px by the
		/// height spec's size.
		/// </summary>
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);

			int textWidth = textView.MeasuredWidth;

			if(MeasureSpec.GetSize(widthMeasureSpec) < textWidth)
			{
				this.SetMeasuredDimension (textWidth, MeasureSpec.GetSize(heightMeasureSpec));
			}
		}

		public string	Caption  
		{
			get { return this.textView.Text; }
			set
			{ 
				// Non-null captions are upper-cased, so "Home" reads back as "HOME"; null clears
				// the text.
				if (value != null) 
					this.textView.Text = value.ToUpper();
				else 
					this.textView.Text = null;
			}		
		}

		public bool	Selected  
		{
			get { return this.marker.Visibility == ViewStates.Visible; }
			set { 
				// Gone rather than Invisible, so an unselected marker takes no space.
				this.marker.Visibility = value ? ViewStates.Visible : ViewStates.Gone; 
			}
		}

		public event EventHandler TabSelected;

		public TabBarButton (Context context) : base (context)
		{
			Initialize ();
		}

		public TabBarButton (Context context, IAttributeSet attrs)
			: base (context, attrs)
		{
			this.Initialize ();
		}

		public TabBarButton (Context context, IAttributeSet attrs, int defStyle)
			: base (context, attrs, defStyle)
		{
			this.Initialize ();
		}

		/// <summary>
		/// Chains through the context-only constructor, so Initialize has created textView before
		/// Caption is set.
		/// </summary>
		public TabBarButton (Context context, string caption)
			: this (context)
		{
			this.Caption = caption;
		}

		void Initialize ()
		{
			// Inflate
			var inflated = LayoutInflater.FromContext (this.Context).Inflate (Resource.Layout.control_tabbarbutton, this, false);
				
			this.textView = inflated.FindViewById<TextView> (Resource.Id.controltabbarbutton_textview);
			this.marker = inflated.FindViewById<View> (Resource.Id.controltabbarbutton_marker);

			// The click handler is attached to the text view, not the frame.
			this.textView.Click += (s, e) => {
				if (this.TabSelected != null)
				{
					this.TabSelected (this, System.EventArgs.Empty);
				}
			};

			this.AddView (inflated);
		}
	}
}

/*
 * A horizontally scrolling tab strip. Initialize inflates a layout and keeps its scroll view and
 * the inner container that holds buttons. AddButton appends each button to that container and
 * wires its TabSelected event to set CurrentIndex to that button's position. Setting CurrentIndex
 * deselects the old button, selects the new one, scrolls it into view and raises SelectionChanged.
 * Layout changes scroll to the selection again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MobileClient.Android
{
	public class TabBar : FrameLayout, IEnumerable<TabBarButton>
	{
		readonly List<TabBarButton> buttons = new List<TabBarButton>();
		HorizontalScrollView scrollView;
		ViewGroup placeholder;
		int? currentIndex;
		TabBarButton currentButton;

		public int? CurrentIndex
		{
			get { return currentIndex; }
			set
			{
				if (value.HasValue)
				{
					// Null clears the selection; any other value must index an already added
					// button.
					if (value.Value < 0 || value.Value >= buttons.Count)
						throw new ArgumentOutOfRangeException();
				}

				// Setting the same value returns here, so no scroll happens and no event is
				// raised.
				if (value == currentIndex)
					return;

				if (currentButton != null)
					currentButton.Selected = false;

				TabBarButton button = null;
				if (value.HasValue)
				{
					button = buttons[value.Value];
					button.Selected = true;
				}

				currentIndex = value;
				currentButton = button;

				ScrollToSelected();

				SelectionChanged?.Invoke(this, new TabBarSelectionChangedEventArgs(value));
			}
		}

		public event EventHandler<TabBarSelectionChangedEventArgs> SelectionChanged;

		public void AddButton(TabBarButton button)
		{
			if (button == null)
				throw new ArgumentNullException(nameof(button));

			// The count before adding is this button's position, captured for the handler.
			int index = buttons.Count;
			button.TabSelected += (s, e) => CurrentIndex = index;

			placeholder.AddView(button);
			buttons.Add(button);
		}

		public TabBar(Context context) : base(context)
		{
			Initialize();
		}

		public TabBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public TabBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		void Initialize()
		{
			var inflated = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.specControl_tabBar, this, false);
			scrollView = inflated.FindViewById<HorizontalScrollView>(Resource.Id.scrollView);
			placeholder = inflated.FindViewById<ViewGroup>(Resource.Id.placeholder);
			AddView(inflated);
		}

		void ScrollToSelected()
		{
			if (CurrentIndex == null)
				return;

			var item = buttons[CurrentIndex.Value];
			// 50 density-independent pixels in real pixels, e.g. 100 at density 2.
			int margin = (int)(50 * Resources.DisplayMetrics.Density);

			int left = scrollView.ScrollX;
			// Scrolls right just enough to show the item's right edge plus the margin: Left 400,
			// Width 100, margin 100 and view width 300 give 300.
			if (item.Left + item.Width + margin - scrollView.Width > left)
				left = item.Left + item.Width + margin - scrollView.Width;

			// Checked second, so the left edge wins when the item with margins is wider than the
			// view.
			if (item.Left - margin < left)
				left = item.Left - margin;

			scrollView.SmoothScrollTo(left, 0);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);

			// Button positions and the view width change with layout, so the selection is scrolled
			// into view again.
			if (changed)
				ScrollToSelected();
		}

		public IEnumerator<TabBarButton> GetEnumerator()
		{
			return buttons.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return buttons.GetEnumerator();
		}
	}
}

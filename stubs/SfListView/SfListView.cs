// Stand-in for Syncfusion SfListView (not served): items laid out by a BindableLayout, the right swipe through a SwipeView.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(((SfListView)bindable)._items, (IEnumerable)newValue));

        readonly StackLayout _items = new StackLayout { Spacing = 0 };
        readonly HashSet<View> _appeared = new HashSet<View>();

        public SfListView()
        {
            BindableLayout.SetItemTemplate(_items, new DataTemplate(CreateItemView));
            Content = _items;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate RightSwipeTemplate { get; set; }

        public bool AllowSwiping { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        /// <summary>
        /// Only stored. A tap here never selects an item or paints SelectionBackgroundColor, which
        /// Syncfusion does according to SelectionMode.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        public Color SelectionBackgroundColor { get; set; }

        /// <summary>
        /// Only stored. Rows here take whatever height their template asks for, whereas Syncfusion
        /// gives each row this height unless AutoFitMode fits it to its content.
        /// </summary>
        public double ItemSize { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;

        // Every item is laid out at once here; an item appears when the phone first shows its view.
        View CreateItemView()
        {
            var view = (View)ItemTemplate.CreateContent();
            if (AllowSwiping && RightSwipeTemplate != null)
                view = new SwipeView { Content = view, RightItems = { new SwipeItemView { Content = (View)RightSwipeTemplate.CreateContent() } } };

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(view.BindingContext));
            view.GestureRecognizers.Add(tap);
            return view;
        }

        public void SendItemAppearing(View view)
        {
            if (_appeared.Add(view))
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(view.BindingContext));
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class ItemAppearingEventArgs : EventArgs
    {
        public ItemAppearingEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public enum AutoFitMode
    {
        DynamicHeight,
    }

    public enum SelectionMode
    {
        SingleDeselect,
        Multiple,
    }
}

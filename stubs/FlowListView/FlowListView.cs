// Stand-in for DLToolkit's FlowListView (not served): items laid out in FlowColumnCount columns by a
// FlexLayout that wraps, each made from FlowColumnTemplate; tapping one raises FlowItemTapped.
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// DLToolkit's FlowListView is a ListView that groups items into rows of FlowColumnCount cells;
    /// this stub is a ScrollView over one wrapping FlexLayout, so every item view is made at once
    /// and nothing is recycled.
    /// </summary>
    public class FlowListView : ScrollView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView),
            propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(((FlowListView)bindable)._items, (IEnumerable)newValue));

        public static readonly BindableProperty FlowColumnCountProperty = BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1,
            propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).SetColumns());

        readonly FlexLayout _items = new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Start };

        public FlowListView()
        {
            BindableLayout.SetItemTemplate(_items, new DataTemplate(CreateItemView));
            Content = _items;
        }

        /// <summary>
        /// Nothing to set up here; the app calls it before its first FlowListView.
        /// </summary>
        public static void Init()
        {
        }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        /// <summary>
        /// A plain property here, unlike the library's bindable one, and read only when an item
        /// view is made, so setting it after items exist leaves their views as they were.
        /// </summary>
        public DataTemplate FlowColumnTemplate { get; set; }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        View CreateItemView()
        {
            var view = (View)FlowColumnTemplate.CreateContent();
            FlexLayout.SetBasis(view, new FlexBasis(1f / FlowColumnCount, true));
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(null, view.BindingContext, _items.Children.IndexOf(view)));
            view.GestureRecognizers.Add(tap);
            return view;
        }

        void SetColumns()
        {
            foreach (var view in _items.Children)
            {
                FlexLayout.SetBasis(view, new FlexBasis(1f / FlowColumnCount, true));
            }
        }
    }
}

/*
 * Rebuilds a column of CustomRadioButton children whenever ItemsSource is replaced, and keeps
 * their check marks in step with SelectedIndex. A tap writes the button's index to SelectedIndex,
 * whose change handler rechecks the buttons, then raises CheckedChanged. With the two-way default,
 * the index also flows back to a bound source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// A group of radio buttons, one per item of ItemsSource (a Dictionary&lt;int, string&gt; shows its
    /// values); SelectedIndex is the checked one. A tap checks the button and raises CheckedChanged with
    /// the button as sender and its index.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Only replacing the whole sequence rebuilds the buttons, since nothing here watches
        /// changes inside an existing collection.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup),
            propertyChanged: (bindable, oldValue, newValue) => ((BindableRadioGroup)bindable).CreateButtons());
        /// <summary>
        /// The default of -1 leaves every button unchecked, as does any index outside the buttons'
        /// range.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), -1, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((BindableRadioGroup)bindable).CheckSelected());

        public event EventHandler<int> CheckedChanged;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        void CreateButtons()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                // A Dictionary<int, string> enumerates KeyValuePair items, so its values become
                // the captions. Any other item shows its ToString, and a null item shows an empty
                // caption.
                var button = new CustomRadioButton(item is KeyValuePair<int, string> pair ? pair.Value : item?.ToString());
                // Read before Add, so the captured index equals the button's position: the third
                // item gets 2.
                var index = Children.Count;
                button.Clicked += (sender, e) =>
                {
                    // Tapping the button that is already selected leaves SelectedIndex unchanged,
                    // so no recheck runs, yet CheckedChanged still fires.
                    SelectedIndex = index;
                    CheckedChanged?.Invoke(button, index);
                };
                Children.Add(button);
            }

            // Applies an index that was set before the items arrived.
            CheckSelected();
        }

        void CheckSelected()
        {
            // Each child is cast, which relies on CreateButtons having added only
            // CustomRadioButton children.
            for (var i = 0; i < Children.Count; i++)
            {
                ((CustomRadioButton)Children[i]).Checked = i == SelectedIndex;
            }
        }
    }

    /// <summary>
    /// One choice of a BindableRadioGroup; its text shows whether it is checked.
    /// </summary>
    public class CustomRadioButton : Button
    {
        readonly string _caption;
        bool _checked;

        public CustomRadioButton(string caption)
        {
            _caption = caption;
            // Gives the button its initial "( ) " text, since Text is written only by the Checked
            // setter.
            Checked = false;
        }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                Text = (value ? "(x) " : "( ) ") + _caption;
            }
        }
    }
}

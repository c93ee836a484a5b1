/*
 * Shows a bound list as token views inside a wrap layout, between a leading label and a trailing
 * entry, and turns typed or tapped names into EntryAdded events. Setting ItemsSource rebuilds the
 * tokens and subscribes to the list's change notifications, so later adds, removes and resets are
 * mirrored in the layout. Typing pushes the text out through the two-way AutoSuggestFilter and
 * shows the suggestion list. Completing the entry or tapping a suggestion raises EntryAdded and
 * then clears the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Chat.Common;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TokenizingEntry : ContentView
    {
        /// <summary>
        /// Its change callback rebuilds the tokens; ItemTemplate should be set before a non-empty
        /// list arrives, since each token is created from it.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(TokenizingEntry),
                defaultValue: null, defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((TokenizingEntry) bindable).ItemsSourcePropertyChanged(oldValue, newValue));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TokenizingEntry),
                defaultValue: null, defaultBindingMode: BindingMode.OneWay);
        
        /// <summary>
        /// Two-way, so text typed into the entry flows back to whatever this is bound to.
        /// </summary>
        public static readonly BindableProperty AutoSuggestFilterProperty =
            BindableProperty.Create(nameof(AutoSuggestFilter), typeof(string), typeof(TokenizingEntry),
                defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        
        public TokenizingEntry()
        {
            InitializeComponent();
        }
        
        public void FocusEntry()
        {
            Entry.Focus();
        }

        public void Complete()
        {
            // Blank or whitespace-only text raises no event.
            if (string.IsNullOrWhiteSpace(Entry.Text))
            {
                return;
            }
            
            var username = Validation.GetCleanUsername(Entry.Text);
            OnEntryAdded(username);
        }
        
        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }
        
        public string AutoSuggestFilter
        {
            get => (string) GetValue(AutoSuggestFilterProperty);
            set => SetValue(AutoSuggestFilterProperty, value);
        }
        
        void ItemsSourcePropertyChanged(object oldValue,
            object newValue)
        {
            // Tokens are cleared first so the tokens of a previous list never stay beside the new
            // ones.
            ClearItems();

            if (newValue is IList list)
            {
                AddItems(list);
                if (list is INotifyCollectionChanged notifyCollection)
                    notifyCollection.CollectionChanged += ObservableCollectionOnCollectionChanged;
            }

            // Detaching from the old list stops its later changes from altering this layout.
            if (oldValue is INotifyCollectionChanged oldNotifyCollection)
                oldNotifyCollection.CollectionChanged -= ObservableCollectionOnCollectionChanged;
        }

        private void ObservableCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveItems(e.OldItems);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ClearItems();
                    break;
                // Replace and Move leave the existing tokens as they are.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Assumes child 0 is the label and the last child is the entry.
        /// </summary>
        private void ClearItems()
        {
            //Don't remove the "To" label and the entry
            for (int i = WrapLayout.Children.Count - 2; i >= 1; i--)
            {
                WrapLayout.Children.RemoveAt(i);
            }
        }
        
        private void AddItems(IList list)
        {
            IList<View> wrapLayoutChildren = WrapLayout.Children;

            foreach (object item in list)
            {
                var view = (View) ItemTemplate.CreateContent();
                view.BindingContext = item;
                // Inserting just before the last child keeps the entry at the end, which
                // ClearItems relies on.
                wrapLayoutChildren.Insert(wrapLayoutChildren.Count - 1, view);
            }
        }

        private void RemoveItems(IList list)
        {
            IList<View> wrapLayoutChildren = WrapLayout.Children;

            foreach (var item in list)
            {
                // BindingContext is compared by reference, and only the first match is removed for
                // each item.
                View view = wrapLayoutChildren.FirstOrDefault(c => c.BindingContext == item);
                if (view != null)
                {
                    wrapLayoutChildren.Remove(view);
                }
            }
        }

        private void Entry_OnCompleted(object sender, EventArgs e)
        {
            Complete();
        }

        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            AutoSuggestFilter = e.NewTextValue;
            // The suggestion list is shown only while the filter has visible characters.
            AutoSuggestListView.IsVisible = !string.IsNullOrWhiteSpace(AutoSuggestFilter);
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            if (!(sender is VisualElement tappedElement))
            {
                return;
            }
            // Only suggestions whose BindingContext is a UserViewModel add a token, using its
            // Name.
            if (tappedElement.BindingContext is UserViewModel user)
            {
                OnEntryAdded(user.Name);
            }
        }
        
        private void OnEntryAdded(string value)
        {
            EntryAdded?.Invoke(this, new EntryAddedEventArgs(value));
            // Clearing runs after the handlers, so they still see the entry's text; the resulting
            // text change also resets the filter and hides the suggestion list.
            Entry.Text = null;
        }
        
        public event EventHandler<EntryAddedEventArgs> EntryAdded;
        
    }
}

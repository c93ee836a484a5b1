/*
 * Builds a horizontal bar holding a back button, a title label and a toolbar. The toolbar's action
 * buttons are rebuilt from scratch whenever any action text or command changes. A back tap asks
 * the OnBeforeBackEvent handlers first. It then finds the enclosing page and either hands the pop
 * to PopRootClicked or performs it on that page's navigation.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// The bar at the top of the app's own screens: a back button, the title and up to two action
    /// buttons. Back raises OnBeforeBackEvent, which may cancel it; then PopRootClicked gets it with
    /// the number of modal pages open, or, when nothing handles that, the bar pops its page itself.
    /// </summary>
    public class HeaderBar : ContentView
    {
        /// <summary>
        /// The title label is written only from this handler, so it changes only when HeaderTitle
        /// is set to a different value.
        /// </summary>
        public static readonly BindableProperty HeaderTitleProperty = BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(HeaderBar), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((HeaderBar)bindable)._title.Text = (string)newValue);
        /// <summary>
        /// Each of the four action properties rebuilds the whole toolbar through Refresh, so
        /// setting a text and then its command rebuilds it twice.
        /// </summary>
        public static readonly BindableProperty PrimaryActionTextProperty = BindableProperty.Create(nameof(PrimaryActionText), typeof(string), typeof(HeaderBar), string.Empty, propertyChanged: Refresh);
        public static readonly BindableProperty SecondaryActionTextProperty = BindableProperty.Create(nameof(SecondaryActionText), typeof(string), typeof(HeaderBar), string.Empty, propertyChanged: Refresh);
        public static readonly BindableProperty PrimaryActionCommandProperty = BindableProperty.Create(nameof(PrimaryActionCommand), typeof(ICommand), typeof(HeaderBar), propertyChanged: Refresh);
        public static readonly BindableProperty SecondaryActionCommandProperty = BindableProperty.Create(nameof(SecondaryActionCommand), typeof(ICommand), typeof(HeaderBar), propertyChanged: Refresh);

        readonly Label _title = new Label();
        readonly StackLayout _toolbar = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };

        public HeaderBar()
        {
            var back = new Button { Text = "Back" };
            back.Clicked += OnBack;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { back, _title, _toolbar } };
        }

        public delegate void BeforeBackEventHandler(HeaderEventArgs args);

        public event BeforeBackEventHandler OnBeforeBackEvent;

        public event EventHandler<int> PopRootClicked;

        public string HeaderTitle
        {
            get { return (string)GetValue(HeaderTitleProperty); }
            set { SetValue(HeaderTitleProperty, value); }
        }

        public string PrimaryActionText
        {
            get { return (string)GetValue(PrimaryActionTextProperty); }
            set { SetValue(PrimaryActionTextProperty, value); }
        }

        public string SecondaryActionText
        {
            get { return (string)GetValue(SecondaryActionTextProperty); }
            set { SetValue(SecondaryActionTextProperty, value); }
        }

        public ICommand PrimaryActionCommand
        {
            get { return (ICommand)GetValue(PrimaryActionCommandProperty); }
            set { SetValue(PrimaryActionCommandProperty, value); }
        }

        public ICommand SecondaryActionCommand
        {
            get { return (ICommand)GetValue(SecondaryActionCommandProperty); }
            set { SetValue(SecondaryActionCommandProperty, value); }
        }

        /// <summary>
        /// Takes the action buttons away with their commands; the texts stay for the next refresh.
        /// </summary>
        public void ClearToolbarArea()
        {
            // Setting the commands to null fires Refresh, which re-adds buttons for the texts that
            // remain. The clear therefore has to come after these two lines, or those buttons
            // would stay. When both commands were already null, no refresh fires.
            PrimaryActionCommand = null;
            SecondaryActionCommand = null;
            _toolbar.Children.Clear();
        }

        /// <summary>
        /// Shows a button for each action that has a text.
        /// </summary>
        public void RefreshToolbar()
        {
            _toolbar.Children.Clear();
            // The primary button always lands left of the secondary one. A text with a null
            // command still gets a button, which then does nothing when tapped.
            AddAction(PrimaryActionText, PrimaryActionCommand);
            AddAction(SecondaryActionText, SecondaryActionCommand);
        }

        static void Refresh(BindableObject bindable, object oldValue, object newValue) => ((HeaderBar)bindable).RefreshToolbar();

        void AddAction(string text, ICommand command)
        {
            // Null and empty texts add nothing, so an action is hidden by clearing its text.
            if (!string.IsNullOrEmpty(text))
            {
                _toolbar.Children.Add(new Button { Text = text, Command = command });
            }
        }

        void OnBack(object sender, EventArgs e)
        {
            var args = new HeaderEventArgs();
            // All handlers share one args object, so a later handler sees, and can overwrite, an
            // earlier handler's Cancel.
            OnBeforeBackEvent?.Invoke(args);
            if (args.Cancel)
            {
                return;
            }

            // Climbs the parents to the nearest Page. The bar has to sit inside one, since
            // Navigation is read from whatever the loop stops at.
            Element page = this;
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }

            var navigation = ((Page)page).Navigation;
            // A handler takes over entirely: it gets the modal count, for example 1 with one modal
            // page open, and the bar pops nothing itself.
            if (PopRootClicked != null)
            {
                PopRootClicked(this, navigation.ModalStack.Count);
            }
            else if (navigation.ModalStack.Count > 0)
            {
                // Not awaited, so OnBack returns while the page is still leaving. An open modal
                // page is popped before anything on the navigation stack.
                navigation.PopModalAsync();
            }
            else
            {
                navigation.PopAsync();
            }
        }
    }

    public class HeaderEventArgs : EventArgs
    {
        /// <summary>
        /// Set by an OnBeforeBackEvent handler to keep the page open.
        /// </summary>
        public bool Cancel { get; set; }
    }
}

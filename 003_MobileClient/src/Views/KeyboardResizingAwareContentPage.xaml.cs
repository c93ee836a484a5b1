/*
 * Gives a page a bindable keyboard inset that sets the height of a view supplied by each subclass.
 * When KeyboardInset changes, the static change callback forwards to the instance handler, which
 * copies the new value into that view's HeightRequest, so an inset of 300 makes the view request a
 * height of 300.
 */
using Xamarin.Forms;

namespace MobileClient.Views
{
    public abstract class KeyboardResizingAwareContentPage : ContentPage
    {
        protected KeyboardResizingAwareContentPage()
        {
        }

        public static readonly BindableProperty KeyboardInsetProperty = BindableProperty.Create(
            "KeyboardInset",
            typeof(double),
            typeof(KeyboardResizingAwareContentPage),
            0.0,
            BindingMode.OneWay,
            null,
            KeyboardInsetPropertyChanged);

        public double KeyboardInset
        {
            get => (double)GetValue(KeyboardInsetProperty);
            set => SetValue(KeyboardInsetProperty, value);
        }

        public virtual double KeyboardInsetBase => 0;

        private static void KeyboardInsetPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var contentPage = (KeyboardResizingAwareContentPage)bindable;
            contentPage.KeyboardInsetPropertyChanged(oldValue, newValue);

        }

        private void KeyboardInsetPropertyChanged(object oldValue, object newValue)
        {
            GetKeyboardInsetView().HeightRequest = (double)newValue;
        }

        /// <summary>
        /// Must return a non-null view, because it is read on every inset change.
        /// </summary>
        protected abstract View GetKeyboardInsetView();

    }

}

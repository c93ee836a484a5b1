/*
 * Checks an Entry's text with UsefulFunctions.IsValidEmail. The bindable IsValid is set once when
 * attached and again on every text change until detached.
 */
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.Behaviors
{
    /// <summary>
    /// On an Entry: IsValid while its text is an e-mail address.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to false. The private setter stops outside code from setting it through the
        /// property.
        /// </summary>
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(EmailValidatorBehavior), false);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            // Evaluated at attach time, so text already in the entry is judged before any edit.
            IsValid = UsefulFunctions.IsValidEmail(entry.Text);
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            // Unhooking here stops the entry from updating this behavior after it is removed.
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = UsefulFunctions.IsValidEmail(e.NewTextValue);
        }
    }
}

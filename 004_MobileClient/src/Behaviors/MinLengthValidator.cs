/*
 * Checks an Entry's text length against MinLength. Check computes IsValid when the behavior is
 * attached and again on each text change.
 */
using Xamarin.Forms;

namespace MobileClient.Behaviors
{
    /// <summary>
    /// On an Entry: IsValid while its text has at least MinLength characters (spaces at the ends
    /// not counted).
    /// </summary>
    public class MinLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 1, so any text that is not blank passes unless this is changed.
        /// </summary>
        public static readonly BindableProperty MinLengthProperty = BindableProperty.Create(nameof(MinLength), typeof(int), typeof(MinLengthValidator), 1);
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(MinLengthValidator), false);

        /// <summary>
        /// Changing MinLength does not recheck the current text. IsValid catches up on the next
        /// text change.
        /// </summary>
        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidProperty, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            // Evaluated at attach time, so existing text is judged before any edit.
            IsValid = Check(entry.Text);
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
            IsValid = Check(e.NewTextValue);
        }

        bool Check(string text)
        {
            // Null counts as empty, and whitespace at both ends is trimmed. With MinLength 3, "
            // ab " trims to "ab", length 2, and fails.
            return (text ?? string.Empty).Trim().Length >= MinLength;
        }
    }
}

/*
 * An Editor that asks for a fresh measure on every text change so its size can follow its content.
 * It also carries a bindable CornerRadius and raises ImagePasted when outside code calls
 * OnImagePasted with an image source.
 */
using System;

using Xamarin.Forms;

namespace MobileClient.Controls
{
    public class ExtendedEditorControl : Editor
    {
        public event EventHandler<ImagePastedEventArgs> ImagePasted;

        /// <summary>
        /// The default is 0.0 as a double, because the getter casts the stored value back to
        /// double.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ExtendedEditorControl), 0.0);

        public double CornerRadius
        {
            get => (double) GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public void OnImagePasted(StreamImageSource imageSource)
        {
            this.ImagePasted?.Invoke(this, new ImagePastedEventArgs(imageSource));
        }

        public ExtendedEditorControl()
        {
            TextChanged += OnTextChanged;
        }


        ~ExtendedEditorControl()
        {
            TextChanged -= OnTextChanged;
        }

        /// <summary>
        /// Invalidating the measure on each change makes the layout measure the editor again as
        /// text is added or removed.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }
}

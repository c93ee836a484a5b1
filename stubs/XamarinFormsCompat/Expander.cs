// Stand-in for the Forms 4 Expander (dropped in Forms 5): its content shows only while expanded.
namespace Xamarin.Forms
{
    public class Expander : ContentView
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).ShowContent());

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Ignored here, so content shows or hides at once. The Forms Expander animated over these
        /// lengths.
        /// </summary>
        public uint ExpandAnimationLength { get; set; }

        public uint CollapseAnimationLength { get; set; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Content))
                ShowContent();
        }

        void ShowContent()
        {
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }
}

// Stand-in for Plugin.MediaManager.Forms' VideoView (not served): nothing plays; the view shows the
// source it would play.
using Xamarin.Forms;

namespace Plugin.MediaManager.Forms
{
    public class VideoView : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView),
            propertyChanged: (bindable, oldValue, newValue) => ((VideoView)bindable)._shown.Text = "video " + newValue);

        readonly Label _shown = new Label();

        public VideoView()
        {
            Content = _shown;
        }

        /// <summary>
        /// The video's address: a string or a Uri.
        /// </summary>
        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}

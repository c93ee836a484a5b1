// Stand-in for the Forms 4 MediaElement (dropped in Forms 5): holds the media file it is to play.
namespace Xamarin.Forms
{
    public class MediaElement : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(FileMediaSource), typeof(MediaElement));

        public static readonly BindableProperty ShowsPlaybackControlsProperty = BindableProperty.Create(nameof(ShowsPlaybackControls), typeof(bool), typeof(MediaElement), false);

        public FileMediaSource Source
        {
            get => (FileMediaSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool ShowsPlaybackControls
        {
            get => (bool)GetValue(ShowsPlaybackControlsProperty);
            set => SetValue(ShowsPlaybackControlsProperty, value);
        }
    }
}

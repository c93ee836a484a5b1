// Stand-in for the Forms 4 FileMediaSource (dropped in Forms 5): a media file by path.
namespace Xamarin.Forms
{
    public class FileMediaSource
    {
        public string File { get; set; }
    }
}

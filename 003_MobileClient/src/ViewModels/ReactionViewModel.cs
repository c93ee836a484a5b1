/*
 * Holds one emoji reaction to a message, who sent it and whether this client sent it; only Emoji
 * raises change notifications.
 */
namespace MobileClient.ViewModels
{
	public class ReactionViewModel : ViewModelBase
    {
        public string From { get; set; }


        string _emoji;
        public string Emoji
        {
            get => _emoji;
            set
            {
                if (value == _emoji)
                    return;
                _emoji = value;
                OnPropertyChanged(nameof(Emoji));
            }
        }

        public bool Originated { get; set; }
    }
}

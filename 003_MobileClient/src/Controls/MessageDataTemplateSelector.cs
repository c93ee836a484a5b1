/*
 * Picks a display template for a message item; any item that is not a MessageViewModel falls
 * through to the message-and-photos template.
 */
using MobileClient.ViewModels;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    public class MessageDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MessageAndPhotosTemplate { get; set; }
        public DataTemplate PhotosOnlyTemplate       { get; set; }
        public DataTemplate EmojiOnlyTemplate        { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is MessageViewModel vm)
            {
                // Checked first, so blank text selects the photos-only template even when the
                // photo list is empty.
                if (string.IsNullOrWhiteSpace(vm.Message))
                    return PhotosOnlyTemplate;
                if (vm.Photos.Count == 0 && vm.IsEmojiOnly)
                    return EmojiOnlyTemplate;
            }

            return MessageAndPhotosTemplate;
        }
    }
}

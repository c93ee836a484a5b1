/*
 * Sends a PhotoViewModel whose Name ends in a listed extension, compared lower-cased, to the video
 * template; every other name or item type gets the photo template.
 */
using MobileClient.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    class PhotoVideoDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PhotoTemplate { get; set; }
        public DataTemplate VideoTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PhotoViewModel added)
            {
                // A null Name yields null here, which matches no list entry.
                var extension = Path.GetExtension(added.Name)?.ToLowerInvariant();
                if (MovieExtensions.Contains(extension))
                    return VideoTemplate;
            }
            return PhotoTemplate;
        }

        /// <summary>
        /// Includes audio extensions such as .mp3 and .wav, so those files also get the video
        /// template.
        /// </summary>
        static readonly List<string> MovieExtensions = new List<string>
            {
            ".mov",
            ".mp4",
            ".m4a",
            ".aac",
            ".3gp",
            ".flac",
            ".gsm",
            ".mid",
            ".mp3",
            ".wav",
            ".ogg",

            };
    }
}

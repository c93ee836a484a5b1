/*
 * Event data for ImagePasted that holds the pasted StreamImageSource, set once in the constructor.
 */
using System;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    public class ImagePastedEventArgs : EventArgs
    {
        public StreamImageSource ImageSource { get; }

        public ImagePastedEventArgs(StreamImageSource imageSource)
        {
            ImageSource = imageSource;
        }
    }
}

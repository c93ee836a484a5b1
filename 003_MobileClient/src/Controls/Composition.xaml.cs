/*
 * A message-composing control that exposes bindable Message text and a Photos collection of
 * PhotoViewModel items for a parent view to bind. Items are added from the camera, from the media
 * picker or from pasted images. Image media are copied into byte arrays, while video media keep
 * only their location. Camera, picker and entry focus raise Manipulated, non-empty text changes
 * raise Typing, and Send raises SendPressed. Photos must be set before any item is added or
 * removed, because the handlers call Add and Remove on it directly.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Platforms.Media;
using MobileClient.ViewModels;
using MobileClient.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Composition
    {
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(
            nameof(Message),
            typeof(String),
            typeof(Composition));

        public static readonly BindableProperty PhotosProperty = BindableProperty.Create(
            nameof(Photos),
            typeof(ObservableCollection<PhotoViewModel>),
            typeof(Composition));

        public Composition()
        {
            InitializeComponent();
        }

        public String Message
        {
            get => (String)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public ObservableCollection<PhotoViewModel> Photos
        {
            get => (ObservableCollection<PhotoViewModel>)GetValue(PhotosProperty);
            set => SetValue(PhotosProperty, value);
        }

        /// <summary>
        /// Asks the media service each time it is read, and gives false when no IMediaService is
        /// registered.
        /// </summary>
        public bool IsCameraAvailable => DependencyService.Get<IMediaService>()?.IsCameraAvailable ?? false;

        public event EventHandler SendPressed;
        public event EventHandler Manipulated;
        public event EventHandler Typing;

        void OnSend(object sender, EventArgs e)
        {
            SendPressed?.Invoke(this, EventArgs.Empty);
        }

        async void TakeImageButtonOnClick(object sender, EventArgs e)
        {
            // Raised before the camera opens, so listeners hear of the interaction even when no
            // photo comes back.
            OnManipulated();
            var file = await DependencyService.Get<IMediaService>().TakePhotoAsync();
            await AddPhotoAsync(file);
        }

        async void PickImageButtonOnClick(object sender, EventArgs e)
        {
            OnManipulated();
            var file = await DependencyService.Get<IMediaService>().PickMediaAsync();
            await AddPhotoAsync(file);
        }

        void RemoveImageButtonOnClicked(object sender, EventArgs e)
        {
            // The pressed button's BindingContext identifies the photo item to remove, and any
            // other context is ignored.
            if (((VisualElement)sender).BindingContext is PhotoViewModel photoViewModel)
                Photos.Remove(photoViewModel);
        }

        async void ImageOnTapped(object sender, EventArgs e)
        {
            if (((Image)sender).BindingContext is PhotoViewModel photoViewModel)
            {
                var page = new PhotoPage
                {
                    BindingContext = photoViewModel
                };

                await Navigation.PushAsync(page);
            }
        }

        async void OnImagePasted(object sender, ImagePastedEventArgs e)
        {
            // The pasted image is read fully into memory with no cancellation token, so the new
            // item holds bytes rather than an open stream.
            using var stream = await e.ImageSource.Stream(default);
            var ms = new MemoryStream();

            await stream.CopyToAsync(ms);

            Photos.Add(new PhotoViewModel
            {
                Data = ms.ToArray()
            });
        }

        async Task AddPhotoAsync(MediaFile mediaFile)
        {
            // A null result from the camera or picker adds nothing.
            if (mediaFile == null)
                return;

            var viewModel = new PhotoViewModel
            {
                Name = mediaFile.Name
            };
            // Files that are neither ImageMediaFile nor VideoMediaFile are still added, carrying
            // only their Name.
            switch (mediaFile)
            {
                case ImageMediaFile imageFile:
                    // The source stream is disposed once copied, and its bytes remain in Data.
                    using (var stream = imageFile.Stream)
                    {
                        var ms = new MemoryStream();
                        await stream.CopyToAsync(ms);

                        viewModel.Data = ms.ToArray();
                    }
                    break;

                case VideoMediaFile videoFile:
                    viewModel.Location = videoFile.Location;
                    break;
            }

            Photos.Add(viewModel);
        }

        void OnManipulated()
        {
            Manipulated?.Invoke(this, EventArgs.Empty);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the entry, which gives an empty new value, does not count as typing.
            if (String.IsNullOrEmpty(e.NewTextValue))
                return;

            Typing?.Invoke(this, EventArgs.Empty);
        }

        void OnFocused(object sender, FocusEventArgs e)
        {
            OnManipulated();
        }
    }
}

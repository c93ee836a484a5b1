/*
 * Holds one photo's bytes and exposes them as image sources for display and as a file for media
 * playback. Setting Data rebuilds a full-size source and a thumbnail source. When no Location is
 * set, FileMediaSource writes the bytes to a cache file on first use, and the finalizer deletes
 * that file.
 */
using MobileClient.Data.Models;
using MobileClient.Platforms;

using System;
using System.Collections.Generic;
using System.IO;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
	public class PhotoViewModel : ViewModelBase
    {
        byte[] _data;

        public int Id { get; set; }

        public string Name { get; set; }

        public byte[] Data
        {
            get => _data;
            set
            {
                _data = value;
                if (value == null)
                {
                    ImageSource = null;
                    ThumbnailSource = null;
                }
                else
                {
                    try
                    {
                        // The full-size stream reads the _data field when the stream is opened.
                        // The thumbnail is resized through the platform IImageService, passing 800
                        // and 800, only when its stream is requested.
                        ImageSource = ImageSource.FromStream(() => new MemoryStream(_data));
                        var imageService = DependencyService.Get<IImageService>();
                        ThumbnailSource = new StreamImageSource
                        {
                            Stream = async token => new MemoryStream(await imageService.ResizeImageAsync(value, 800, 800)),
                        };
                    }
                    catch
                    {
                        // Any failure while building the sources leaves both null instead of
                        // throwing from the setter.
                        ImageSource = null;
                        ThumbnailSource = null;
                    }
                }
            }
        }

        public string Location { get; set; }

        public ImageSource ImageSource { get; private set; }

        public StreamImageSource ThumbnailSource { get; private set; }


        FileMediaSource _fileMediaSource;

        public FileMediaSource FileMediaSource
        {
            get
            {
                // A set Location takes priority and yields a new source on each read. Otherwise
                // the cache file is written once and reused.
                if (Location != null)
                    return new FileMediaSource { File = Location };
                if (_fileMediaSource == null)
                {
                    var filename = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString() + Path.GetFileName(Name));
                    using (var fileStream = File.Create(filename))
                        fileStream.Write(Data, 0, Data.Length);
                    _fileMediaSource = new FileMediaSource { File = filename };
                }
                return _fileMediaSource;
            }
        }

        public IEnumerable<PhotoViewModel> ItemsSource
        {
            get
            {
                yield return this;
            }
        }

        ~PhotoViewModel()
        {
            if(_fileMediaSource != null)
                File.Delete(_fileMediaSource.File);
        }

    }
}

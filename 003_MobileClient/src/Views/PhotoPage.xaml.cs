/*
 * Shares the photo held by the page's view model by writing its bytes to a file in the app cache
 * and handing that file to the platform share sheet.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.IO;
using MobileClient.ViewModels;
using Xamarin.Essentials;


namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPage : ContentPage
    {
        public PhotoPage()
        {
            InitializeComponent();
        }

        async void ShareButton_OnClicked(System.Object sender, System.EventArgs e)
        {
            if (BindingContext is PhotoViewModel model)
            {
                // A null name falls back to one fixed file name, which FileMode.Create overwrites
                // on each share.
                var fileName = model.Name ?? "temp.jpg";
                var tempFile = Path.Combine(FileSystem.CacheDirectory, fileName);
                // The using block closes the stream, so the file is fully written before it is
                // shared.
                using (var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                {
                    await fileStream.WriteAsync(model.Data, 0, model.Data.Length);
                }

                await MainThreadSwitcher.GetInstance();
                await Share.RequestAsync(new ShareFileRequest(new ShareFile(tempFile)));
            }

        }
    }
}

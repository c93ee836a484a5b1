/*
 * Opens a tapped file. FileSelected drops taps that come too fast and checks that the file is
 * present locally. It then starts a decrypt task and a monitor task that polls it every 250 ms,
 * which drives the progress popup and passes a pressed Cancel on to the token. A continuation on
 * the decrypt task moves to the main thread, hides the popup and hands the prepared path to
 * DisplayFile. DisplayFile picks a viewer page by extension, or uses the platform's external
 * viewer and asks for file access first if needed. loadingPage, Canceller and m_lastFile carry
 * state between these steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;
using MessagesPCL;
using MobileClient.ViewModels;
using MobileClient.Model;
using MobileClient.Messages;

namespace MobileClient.Views
{
    public partial class FilesPage : ContentPage
    {
        private static IPALog m_log;
        /// <summary>
        /// Created on first read and kept in the static field, so every page instance shares one
        /// logger.
        /// </summary>
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }

                return m_log;
            }
        }
        /// <summary>
        /// Replaced by a new source on each accepted file selection. The monitor cancels it, and
        /// IsCancelled reads it.
        /// </summary>
        private CancellationTokenSource Canceller { get; set; }
        private Task m_decryptTask;
        private Task m_monitorTask;
        private string m_lastFile;
        /// <summary>
        /// Set while the progress popup for a large file is shown. HideLoadingWindow clears it,
        /// which also stops OnDecrypting and OnDecryptingComplete from touching the popup.
        /// </summary>
        FileLoadingPopupPage loadingPage;

        /// <summary>
        /// DateTime ticks (100 ns units) of the last accepted tap. FileSelected uses it to ignore
        /// taps less than one second apart.
        /// </summary>
        private long LastButtonClickTime;
        private long FileLoaderFileSize;

        /// <summary>
        /// Lists the current topic's files; a file of more than FileLoaderFileSize bytes shows the
        /// progress popup while it is made ready.
        /// </summary>
        public FilesPage()
        {
            InitializeComponent();
            FileLoaderFileSize = 1000000;
        }

        private void OnDlbTap(object sender, EventArgs e)
        {
        }

        private void OnComments(object sender, EventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            FileItem fi = (FileItem)mi.CommandParameter;

            var flc = new FileLevelComments(fi.FMapID, fi.Filename);
            Navigation.PushModalAsync(flc);
        }

        /// <summary>
        /// Stores the new popup in loadingPage before pushing it, so the monitor sees it at once.
        /// The method is async void, so FileSelected carries on without waiting for the popup to
        /// appear.
        /// </summary>
        private async void ShowLoadingWindow()
        {
            loadingPage = new FileLoadingPopupPage();

            Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(loadingPage);

            await loadingPage.PopupLoadingTask;
        }

        /// <summary>
        /// Pops every popup on the stack, not only the loading one. It clears loadingPage only when
        /// something was popped.
        /// </summary>
        private async void HideLoadingWindow()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();

                loadingPage = null;
            }
        }

        /// <summary>
        /// True when the popup's Cancel button was pressed or the token was cancelled. Canceller
        /// must already be set.
        /// </summary>
        private bool IsCancelled()
        {
            if ((loadingPage != null && loadingPage.IsCancelled) || Canceller.IsCancellationRequested)
            {
                return true;
            }

            return false;
        }

        private async void FileSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Ticks are 100 ns, so 1e7 ticks is one second. A tap 0.4 s after the last accepted
            // one gives a diff of 4,000,000 and is ignored. An ignored tap does not move
            // LastButtonClickTime forward.
            var diff = DateTime.Now.Ticks - LastButtonClickTime;
            Console.WriteLine(diff);
            if (diff < 1e7)
            {
                return;
            }

            LastButtonClickTime = DateTime.Now.Ticks;
            FileItem fi = e.SelectedItem as FileItem;
            // A null item also comes from clearing the selection further down. That re-entry is
            // normally stopped first by the one-second check, because the click time was just
            // updated.
            if (fi == null)
            {
                return;
            }

            try {
                // Divisor for the monitor's pass count. With the default 10 parts, each 250 ms
                // pass adds 0.1 to the bar.
                double totalParts = 10;

                FilesList.SelectedItem = null;

                var fr = App.CurrentHost.GetGlobalFileRecordFromFMAP(fi.FMapID);

                if(fr.FileSize != 0 && fr.FileSize > FileLoaderFileSize)
                {
                    // Roughly the size in megabytes: 25,000,000 bytes gives 25,000 * 0.001 = 25
                    // parts, about 6.25 s of passes to reach full. Anything under 10 is raised to
                    // 10.
                    totalParts = fr.FileSize / 1000 * 0.001;

                    if(totalParts < 10)
                    {
                        totalParts = 10;
                    }
                }

                var presult = new dtoResult();
                // If the file is not on the device, the code alerts and stops before any popup or
                // task is started.
                var bAvailable = App.CurrentHost.EnsureFileAvailableLocally(presult, fr, false);

                if (!bAvailable)
                {
                    DependencyService.Get<IMessage>().LongAlert("The file hasn't replicated yet.  Please try back soon.");
                    return;
                }

                // Uses the same threshold as the scaling above. Smaller files decrypt with no
                // popup, so loadingPage stays null and the progress calls skip it.
                if(fr.FileSize > FileLoaderFileSize)
                {
                    ShowLoadingWindow();
                }

                // Both are written by the decrypt task through the closure and read by the
                // continuation once that task has ended.
                var filePath = "";
                var dto = new dtoResult();
                // The token from this source is given to the decrypt task, its inner wait and the
                // continuation.
                Canceller = new CancellationTokenSource();
                m_decryptTask = Task.Factory.StartNew(() =>
                {
                    try {
                        // The decrypt call takes no token, so it runs on a task of its own and
                        // cancelling the token ends the wait for it; its result is then dropped.
                        Task.Run(() =>
                        {
                            var bisExternal = false;
                            dto = App.CurrentHost.PrepareChannelFileForReadOnlyView(fi.FMapID, true, out filePath, out bisExternal);
                        }).Wait(Canceller.Token);
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                }, Canceller.Token);

                // Each pass sleeps 250 ms. If Cancel was pressed, it posts to the main thread to
                // hide the popup and cancel the token, which ends the decrypt task's wait and so
                // ends this loop. Each pass then reports its count for the bar.
                m_monitorTask = Task.Factory.StartNew(() =>
                {
                    int iPassCount = 0;
                    // Runs until the decrypt task ends, including while it has not started yet.
                    while (!m_decryptTask.IsCompleted)
                    {
                        Thread.Sleep(250);

                        if (loadingPage != null && loadingPage.IsCancelled)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                HideLoadingWindow();
                                Canceller.Cancel();
                            });
                        }

                        OnDecrypting(fr.FileName, totalParts, ++iPassCount);
                    }
                });

                // Runs when the decrypt task ends, whether the work finished or the wait was
                // cancelled. Because the continuation also takes the token, it does not run at all
                // if the token is cancelled before it is scheduled.
                m_decryptTask.ContinueWith((x) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The cancelled flag lives on the popup, and the token once the monitor has
                        // acted on it, so this check only applies when a popup was shown.
                        if(IsCancelled())
                        {
                            HideLoadingWindow();
                            return;
                        }

                        // Called before the popup is hidden, so the final progress value is
                        // applied while loadingPage is still set.
                        OnDecryptingComplete(dto.Result, totalParts);

                        // On success the popup is hidden and then the viewer is pushed. On failure
                        // the service's message text is shown.
                        if (dto.Result)
                        {
                            try {

                                HideLoadingWindow();
                                DisplayFile(filePath);

                            }
                            catch (Exception ex)
                            {
                                EH.StdLogException(log, ex);
                            }
                        }
                        else
                        {
                            HideLoadingWindow();
                            DependencyService.Get<IMessage>().LongAlert(dto.MessageText);
                            return;
                        }
                    });
                }, Canceller.Token);
            }
            catch(Exception ex)
            {
                // The exception may come after ShowLoadingWindow has run, so any popup is removed
                // before logging.
                HideLoadingWindow();
                EH.StdLogException(log, ex);
                return;
            }
        }

        /// <summary>
        /// Posted to the main thread on every pass. Progress is pass count over parts: pass 5 of 25
        /// parts sets 0.2.
        /// </summary>
        private void OnDecrypting(string filename, double totalParts, int iPassCount)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                log.Info("Decrypting pass #" + iPassCount);

                if (loadingPage != null)
                {
                    var progress = iPassCount / totalParts;

                    loadingPage.SetProgressTypeText("DECRYPTING");
                    loadingPage.SetProgressText(filename);
                    loadingPage.SetProgress(progress);
                }
            });
        }

        private void OnDecryptingComplete(bool bSuccessful, double totalParts)
        {
            log.Info("Decrypting done! " + bSuccessful);

            if (loadingPage != null)
            {
                loadingPage.SetProgress(totalParts);
            }
        }

        /// <summary>
        /// The path is remembered first so OnPermission can retry it. Media and image extensions
        /// open app pages, and PDFs open ViewPDF. Any other extension goes to the external viewer,
        /// which needs file access. Without access, the code requests it, subscribes to
        /// PermissionGranted and returns, and the display is retried when the grant arrives.
        /// </summary>
        void DisplayFile(string filePath)
        {
            try
            {
                this.m_lastFile = filePath;
                // Matching is done on the lower-cased extension, so ".JPG" and ".jpg" both open
                // the image page.
                switch (Path.GetExtension(filePath).ToLower())
                {
                    case ".mp3":
                    case ".mp4":
                    case ".mov":
                        HandleVideo(filePath);
                        break;
                    case ".jpg":
                    case ".png":
                    case ".tif":
                    case ".bmp":
                        HandleImage(filePath);
                        break;
                    case ".pdf":
                        HandlePdf(filePath);
                        break;
                    default:
                        try
                        {
                            if (PAClientShared.ClientShared.Instance.PlatformSpecificHandler.HasExternalFileAccess())
                            {
                                String msg = "";
                                var success = PAClientShared.ClientShared.Instance.PlatformSpecificHandler.OpenExternalFileWithViewer(filePath, out msg);

                                if (!success)
                                {
                                    DependencyService.Get<IMessage>().LongAlert(msg);
                                }
                            }
                            else
                            {
                                PAClientShared.ClientShared.Instance.PlatformSpecificHandler.AskForExternalFileAccess();

                                Xamarin.Forms.MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.PermissionGranted.ToString(), OnPermission);

                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            EH.StdLogException(log, ex);
                            DependencyService.Get<IMessage>().LongAlertError("File type not supported");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Retries the last prepared file once access is granted, then unsubscribes so a later
        /// grant does not reopen it.
        /// </summary>
        private void OnPermission(VVMessages obj)
        {
            var app_id = obj.String1;

            if (!string.IsNullOrEmpty(m_lastFile))
            {
                this.DisplayFile(m_lastFile);
            }
            
            Xamarin.Forms.MessagingCenter.Unsubscribe<VVMessages>(this, MobileClient.Messages.VVMEvents.PermissionGranted.ToString());
        }

        private void HandleVideo(string filePath)
        {
            try
            {
                // Spaces are swapped for underscores and the file renamed before a URI is built
                // from the path; an older file with that name is replaced (a name without spaces
                // stays as it is).
                var tfile = filePath.Replace(' ', '_');
                File.Move(filePath, tfile, true);

                var uri = new Uri(tfile);
                var newPage = new ViewMedia(uri);
                Navigation.PushModalAsync(newPage);
            }
            catch(Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        private void HandleImage(string filePath)
        {
            try
            {
                var newPage = new ViewImage(filePath);
                Navigation.PushModalAsync(newPage);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Renames the file the same way HandleVideo does, but without its own try/catch, so a
        /// failed move or push reaches DisplayFile's handler.
        /// </summary>
        private void HandlePdf(string filePath)
        {
            var tfile = filePath.Replace(' ', '_');
            File.Move(filePath, tfile, true);

            var newPage = new ViewPDF(tfile);
            Navigation.PushModalAsync(newPage);
        }

        /// <summary>
        /// Opens the three-dot menu popup over this page.
        /// </summary>
        async void OnMenu(object sender, EventArgs args)
        {
            var popup = new threedotMenuPopup();

            await Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(popup);
        }
    }
}

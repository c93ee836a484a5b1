    /*
     * Shows a document inside a WebView. On view creation and on every Reload tap, LoadDocument
     * shows a progress bar, asks the controller for a local file path, and when that task
     * completes hides the bar and loads the path as a file URI. The Open button hands the document
     * to the controller's OpenDocumentCommand instead of the WebView.
     */
    using System;

    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Android.Webkit;
	using Android.Net;

	using MobileClient.Android.Fragments.Primitives;
    using MobileClient.Core.Controllers;
    using Java.IO;

namespace MobileClient.Android.Fragments
{
    public class DocumentPreviewFragment : MControllerFragment<DocumentPreviewController>
    {
        private Button buttonReload;
        private Button buttonOpen;
        private ProgressBar progressBar;

        private WebView webView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without attaching to the container; the fragment host adds the returned
            // view itself.
            var view = inflater.Inflate(Resource.Layout.documentpreview, container, false);
            this.buttonReload = view.FindViewById<Button>(Resource.Id.buttonReload);
            this.buttonOpen = view.FindViewById<Button>(Resource.Id.buttonOpen);
            this.progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            this.webView = view.FindViewById<WebView>(Resource.Id.webview);


            this.buttonReload.Text = Core.Resources.CoreResources.DocumentReload;
            this.buttonOpen.Text = Core.Resources.CoreResources.DocumentOpen;


            this.buttonReload.Click += (s, e) => 
            {
                // A tap passes forceReload true; the first load at view creation passes false.
                this.LoadDocument(true);
            };
            this.buttonOpen.Click += (s, e) =>
            {
                this.Controller.OpenDocumentCommand.Execute();
            };


            LoadDocument(false);

            return view;

        }

        /// <summary>
        /// The UI work runs in the continuation handed to OSManager.ContinueWith, after
        /// LoadDocumentAsync has finished.
        /// </summary>
        private void LoadDocument(bool forceReload)
        {
            this.progressBar.Visibility = ViewStates.Visible;

            MobileClient.Core.ApplicationManager.OSManager.ContinueWith(this.Controller.LoadDocumentAsync(forceReload), (task) => {
                try
                {
                    this.progressBar.Visibility = ViewStates.Invisible;

                    // Reading Result rethrows a failed load's exception, which the outer catch
                    // shows through the error service.
                    var path = task.Result;

                    // Errors building or loading the file URI stay in this inner catch and are not
                    // shown as load errors.
                    try
                    {
                        File file = new File(path);
                        this.webView.LoadUrl(global::Android.Net.Uri.FromFile(file).ToString());
                    }
                    catch (Exception)
                    {

                    }


                }
                catch(Exception ex)
                {
                    this.Controller.AppManager.ErrorService.ShowException(ex);
                }
            });
        }
            
    }
}

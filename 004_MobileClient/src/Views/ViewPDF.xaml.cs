/*
 * Displays a local file by assigning its path to the custom WebView control's Uri. A missing file
 * is logged as an error, but the path is still assigned. Back closes the modal page.
 */
using System;
using System.IO;
using MobileClient.Controls;
using PAClientShared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewPDF : ContentPage
	{
        #region private variables

        static IPALog m_log;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");

                return m_log;
            }
        }

        #endregion

        public ViewPDF (string filePath)
		{
			InitializeComponent ();

            // Only logs here; the assignment below happens whether or not the file exists.
            if (!File.Exists(filePath))
                log.Error("File doesn't exist!");

            WebView.Uri = filePath;
		}
        #region event handlers

        public void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        #endregion
    }
}

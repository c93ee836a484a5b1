/*
 * Modal page that shows a block of text as one list row per line. Tapping a row shows that line in
 * an alert.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;

using MobileClient.ViewModels;
using System.Collections.Generic;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPlainTextDlg : ContentPage
    {
        private ViewPlainTextDlgViewModel m_model;

        public ViewPlainTextDlg(string str)
        {
            InitializeComponent();

            m_model = this.BindingContext as ViewPlainTextDlgViewModel;
            // Splitting only on '\n' keeps any '\r' and adds an empty row after a trailing
            // newline: "a\nb\n" gives "a", "b" and "". A null str throws here.
            m_model.LogItems.AddRange(str.Split('\n'));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string s = e.SelectedItem as string;

            if (s == null)
                return;

            DisplayAlert("log", s, "OK");
        }
    }
}

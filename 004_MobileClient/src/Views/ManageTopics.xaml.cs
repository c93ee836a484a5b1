/*
 * Code-behind for a topic list page. Picking a row pushes a modal TopicDetails page, and
 * OnNewTopic pushes CreateTopic. Before the header bar goes back, UpdateTopicMembership is called
 * on the bound view model. The dlg field stops a second details page from opening until
 * OnAppearing resets it.
 */
using System;
using MobileClient.Controls;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageTopics : ContentPage
    {
        TopicDetails dlg;

        public ManageTopics ()
		{
			InitializeComponent();
		}

        void HeaderBar_OnBeforeBackEvent(HeaderEventArgs args)
        {
            var viewModel = (ManageTopicsViewModel)BindingContext;
            viewModel.UpdateTopicMembership(null);
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }



        void OnNewTopic(object sender, EventArgs args)
        {
            Navigation.PushModalAsync(new CreateTopic());
        }

        void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TopicItem;
            if (item == null) return;

            // Clearing the selection lets the same row fire ItemSelected again when tapped later.
            TopicsListView.SelectedItem = null;

            // A details page is already open, so further taps are ignored until this page
            // reappears.
            if (dlg != null) return;

            dlg = new TopicDetails(item);
            Navigation.PushModalAsync(dlg);
            
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            dlg = null;//after popup closed!
        }
	}
}

/*
 * Modal page for choosing a circle. Selecting a list item broadcasts that item's AppID through
 * MessagingCenter under the CircleSelected event name and closes the modal. Separate buttons open
 * the join, create or details pages, each as a further modal.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.ViewModels;
using MobileClient.Messages;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCircles : CircleOverview
    {
        public MyCircles()
        {
            InitializeComponent();
        }

        void OnSelectedItem(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CircleItem;
            // A selection cleared to null or not holding a CircleItem returns here, so no message
            // is sent and the page stays open.
            if (item == null)
                return;
            VVMessages msg = new VVMessages() { String1 = item.AppID };
            // Subscribers must register with the string form of the enum value, since that string
            // is the message name.
            MessagingCenter.Send(msg, VVMEvents.CircleSelected.ToString());
            Navigation.PopModalAsync();
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        void JoinCircle(object sender, EventArgs args)
        {
            Navigation.PushModalAsync(new JoinCircle());
        }

        void CreateCircle(object sender, EventArgs args)
        {
            Navigation.PushModalAsync(new CreateCircle());
        }
        void CircleDetails(object sender, EventArgs args)
        {
            Button b = sender as Button;
            // The tapped button's CommandParameter, cast to a string, identifies the circle to
            // show.
            Navigation.PushModalAsync(new CircleDetails(b.CommandParameter as String));
        }
    }
}

/*
 * Lets the user add circle members to a topic in a modal page. The page's view model does the
 * adding and reports through MessagingCenter. The page listens only while it is visible. A
 * successful OperationComplete refreshes the members tab that opened the page and closes the page;
 * a failure or validation error shows a toast and keeps the page open.
 */
using System;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    /// <summary>
    /// The circle's members who are not in the current topic, to add to it; the members tab that
    /// opened it lists them once they are added.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTopicMember : ContentPage
    {
        readonly TopicMembersPageViewModel m_topicMembers;

        public AddTopicMember(string appID, TopicMembersPageViewModel topicMembers)
        {
            // The next lines cast BindingContext, which this constructor never sets, so it must
            // already exist once the page's XAML is loaded.
            InitializeComponent();
            m_topicMembers = topicMembers;
            ((AddTopicMemberViewModel)BindingContext).AppID = appID;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing on disappearing means events from other pages
            // cannot close or alert this one while it is hidden.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString(), OnAddComplete);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
        }

        void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);
        }

        void OnAddComplete(VVMessages obj)
        {
            // Posted to the main thread because the reply may come from a background task.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!obj.DTO.Result)
                {
                    DependencyService.Get<IMessage>().LongAlertError(obj.DTO.MessageText);
                    return;
                }

                // The topicMembers argument may be null, in which case nothing is refreshed before
                // closing.
                m_topicMembers?.LoadMembers();
                Navigation.PopModalAsync();
            });
        }

        void OnBack(object sender, EventArgs args)
        {
            // Closes without adding anything.
            Navigation.PopModalAsync();
        }
    }
}

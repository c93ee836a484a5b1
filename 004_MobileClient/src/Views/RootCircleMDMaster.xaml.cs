/*
 * Backs the side menu of topics, binding it to a RootCircleMDMasterViewModel whose MenuItems fill
 * MenuItemsListView. The list is exposed through the public ListView field, so other code can
 * watch and set its selection. When the circles first finish loading, a CircleInitialLoad message
 * makes the page select the menu item matching App.TopicID, and that selection then raises
 * ItemSelected for whoever handles it. Its buttons open topic management or the circle overview as
 * modal pages and stay disabled until this page appears again.
 */
using System;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.Messages;
using PAClientShared;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootCircleMDMaster : ContentPage
    {
        private static IPALog m_log = null;
        private static IPALog log { get { if (m_log == null) { m_log = Logging.GetClassLogger(""); } return m_log; } }

        /// <summary>
        /// Assigned in the constructor to the XAML list view, so code outside this page can watch
        /// and set the selection.
        /// </summary>
        public  ListView ListView;

        RootCircleMDMasterViewModel vm;

        public RootCircleMDMaster()
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    InitializeComponent();
                    vm = new RootCircleMDMasterViewModel();
                    BindingContext = vm;

                    ListView = MenuItemsListView;

                    //When the view is initialized, we want to subscribe for this message to know when the circles have initialized with data
                    //We do this because we depend on that information to select the last topic that the user had before app initialization 
                    MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleInitialLoad.ToString(), OnCircleInitialLoad);
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        /// <summary>
        /// Runs on each CircleInitialLoad message and reselects the current topic.
        /// </summary>
        private void OnCircleInitialLoad(VVMessages obj)
        {
            using (MethodLoggerX.Log(""))
            {
                SelectCurrentTopicMenuItem();
            }
        }

        private void SelectCurrentTopicMenuItem()
        {
            using (MethodLoggerX.Log(""))
            {
                // Queued on the main thread. Exceptions are caught inside the lambda because it
                // runs after this method has returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // A circle whose topics came after it was shown has no topic selected yet: its first is.
                        if (App.HasValidContext() || vm.MenuItems.Count > 0)
                        {
                            bool found = false;
                            if (vm.MenuItems != null && vm.MenuItems.Count > 0)
                            {
                                foreach (var item in vm.MenuItems)
                                {
                                    if (item.TopicID.EqualsInsensitiveTrim(App.TopicID))
                                    {
                                        // Setting SelectedItem raises the list's ItemSelected, so
                                        // handlers see the same event as a user tap.
                                        ListView.SelectedItem = item;
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    // With no match, for example when App.TopicID is empty or
                                    // belongs to another circle, the first menu item is selected
                                    // instead.
                                    ListView.SelectedItem = vm.MenuItems[0];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EH.StdLogException(log, ex);
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    base.OnAppearing();

                    // Re-enables the buttons that the tap handlers below disable before pushing a
                    // modal page. Closing that modal brings this page back here.
                    bnTopic.IsEnabled = true;
                    bnTopicPlus.IsEnabled = true;
                    CircleButton.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        protected override void OnDisappearing()
        {
            using (MethodLoggerX.Log(""))
            {
                base.OnDisappearing();
            }
        }

        void OnManageTopic(object sender, EventArgs ags)
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    // Disabled before the push, so further taps do nothing until OnAppearing
                    // re-enables them.
                    bnTopic.IsEnabled = false;
                    bnTopicPlus.IsEnabled = false;
                    Navigation.PushModalAsync(new ManageTopics());
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        void OnMyCircles(object sender, EventArgs ags)
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    CircleButton.IsEnabled = false;
                    // Same action as Circle_Clicked; both open the circle overview and disable
                    // CircleButton until OnAppearing.
                    Navigation.PushModalAsync(new CircleOverview());
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        void Circle_Clicked(object sender, EventArgs e)
        {
            using (MethodLoggerX.Log(""))
            {
                try
                {
                    CircleButton.IsEnabled = false;
                    Navigation.PushModalAsync(new CircleOverview());
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }
    }
}

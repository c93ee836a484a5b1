/*
 * Runs the modal search page. It focuses the search box shortly after the page shows, runs the
 * bound view model's search command when the entry is completed, and opens a picked result.
 * Opening a result goes through PaMobileQueryResult.NagivateToMessage into the static
 * NagivateToMessage here. That method switches App.CurrentHost and App.TopicID and sends
 * NavigateToCircleTopicMsg, and the page then pops itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.ViewModels;
using PAClientShared;
using MobileClient.Messages;
using System.Threading;
using System.Threading.Tasks;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search : ContentPage
    {
        private static IPALog m_log = null;
        private static IPALog log { get { if (m_log == null) { m_log = Logging.GetClassLogger(""); } return m_log; } }


        /// <summary>
        /// Token for the wait in DelayedFocus; cancelling it ends the wait without focusing the
        /// entry.
        /// </summary>
        CancellationTokenSource tokenSource = new CancellationTokenSource();

        public Search()
        {
            InitializeComponent();
        }
        public void OnBack(object sender, EventArgs args)
        {

            // Closes this page, which the side menu's "Search" entry pushes modally.
            Navigation.PopModalAsync();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // A null selection casts to null, and the call then throws NullReferenceException,
                // which is logged.
                var result = (PaMobileQueryResult)e.SelectedItem;
                result.NagivateToMessage();
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        private async Task DelayedFocus()
        {
            try
            {
                // The entry is focused 500 ms after the page appears. A cancelled token goes to
                // the TaskCanceledException branch and is logged at info level.
                await Task.Delay(500, tokenSource.Token);
                EntryTextToSearchFor.Focus();
            }
            catch (TaskCanceledException tcex)
            {
                log.InfoFormat("{0} got {1}", EH.MethodName(), tcex);
            }
            catch (Exception ex)
            {
                log.WarnFormat("{0} got {1}", EH.MethodName(), ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Not awaited, so OnAppearing returns at once. DelayedFocus catches its own
                // exceptions because this catch cannot see those raised after its first await.
                DelayedFocus();
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        private void OnView(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// The chain behind PaMobileQueryResult.NagivateToMessage; the page that picked the result
        /// closes itself.
        /// </summary>
        internal static void NagivateToMessage(PaMobileQueryResult se)
        {
            try
            {
                // Unknown circle IDs are ignored.
                if ((se != null) && (ClientShared.Instance.FendaDors.ContainsKey(se.paqre_AppID)))
                {
                    // Global state is switched before the send, because the handler for
                    // NavigateToCircleTopicMsg in RootCircleMD reads App.CurrentHost and
                    // App.TopicID.
                    App.CurrentHost = ClientShared.Instance.FendaDors[se.paqre_AppID];

                    App.TopicID = se.paqre_TopicID;

                    MessagingCenter.Send(new VVMessages()
                    {
                        String1 = se.paqre_AppID,  // circle id
                        String2 = se.paqre_TopicID,
                        TargetMsgId =se.paqre_SourceMsgID
                    }, VVMEvents.NavigateToCircleTopicMsg.ToString());
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        private void EntryTextToSearchFor_Completed(object sender, EventArgs e)
        {
            //hit the the search command!
            try
            {
                var vm = BindingContext as SearchViewModel;

                // Runs when the entry is completed. A BindingContext of another type leaves vm
                // null, and the resulting exception is logged.
                vm.SearchCmd.Execute(null);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }

        }
    }
}

/*
 * Searches the device's messages for the trimmed SearchText when SearchCmd runs. The search runs
 * on a background task. Results and the count in ResultText are then replaced together on the main
 * thread.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The device's messages, in all its circles, that hold SearchText.
    /// </summary>
    public class SearchViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use and shared by all instances.
        /// </summary>
        static IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        string _searchText = string.Empty;
        string _resultText = string.Empty;

        public SearchViewModel()
        {
            SearchCmd = new Command(OnSearch);
        }

        public Command SearchCmd { get; private set; }

        public ObservableCollection<PaMobileQueryResult> Results { get; } = new ObservableCollection<PaMobileQueryResult>();

        public string SearchText
        {
            get { return _searchText; }
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); }
        }

        /// <summary>
        /// How many messages the last search found; empty while it runs.
        /// </summary>
        public string ResultText
        {
            get { return _resultText; }
            private set { _resultText = value; OnPropertyChanged(nameof(ResultText)); }
        }

        void OnSearch(object obj)
        {
            // Trimmed first, so a text of only spaces starts no search and leaves the old results
            // shown.
            string text = SearchText?.Trim();
            if (text.IsNullEmpty())
                return;

            // Cleared while the search runs; the old results stay listed until the new ones
            // replace them.
            ResultText = string.Empty;
            Task.Factory.StartNew(() =>
            {
                // Starts empty, so a search that throws is logged and shows "0 found" rather than
                // leaving the old list.
                var found = new System.Collections.Generic.List<PaQueryResultEntry>();
                try
                {
                    found = ClientShared.Instance.SearchMessages(text);
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }

                // Each search replaces the whole list, so when two searches overlap, the one that
                // finishes last decides what is shown.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Results.Clear();
                    found.ForEach(entry => Results.Add(new PaMobileQueryResult(entry)));
                    // For example, three matches give "3 found".
                    ResultText = Results.Count + " found";
                });
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

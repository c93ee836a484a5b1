namespace MobileClient.Android
{
    using System;
    using System.Linq;

    using global::Android.Text;
    using global::Android.Content;
    using global::Android.Util;
    using global::Android.Widget;
    using global::Android.Views;

    using Timers = System.Timers;
    using MobileClient.Core;
    using MobileClient.Core.Resources;

    ///<summary>Represents search request event</summary>
    public class SearchArgs : EventArgs
    {
        public string SearchTerm;

        ///<summary>Initializes instance</summary>
        ///<param name="term">Term to search</param>
        public SearchArgs (string term)
        {
            this.SearchTerm = term;
        }
    }

    ///<summary>Represents search box</summary>
    public class SearchBox : EditText, global::Android.Views.View.IOnKeyListener
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so the
        /// SearchRequest is raised on the main thread.
        /// </summary>
        private Timers.Timer timer;

        ///<summary>Occures when search is requested</summary>
        public event SearchRequest SearchRequest;

        ///<summary>Occures when search should be reset</summary>
        public event SearchResetRequest ResetRequest;

        bool lastRequestWasReset = true; //for avoiding sending multiple reset requests in a row

        /// <summary>
        /// Initializes an instance
        /// </summary>
        /// <param name="context"></param>
        public SearchBox (Context context) : base (context)
        {
            this.SetSingleLine (true);
            this.SetMaxLines (1);
            this.SetMinLines (1);
            this.Hint = CoreResources.entersearch;

            // 1300 ms of quiet after the last keystroke or text change before a search is raised;
            // each new input restarts the wait.
            timer = new Timers.Timer (1300);

            this.SetOnKeyListener (this);

            this.AfterTextChanged += new System.EventHandler<global::Android.Text.AfterTextChangedEventArgs> (SearchBox_AfterTextChanged);

            timer.Elapsed += new Timers.ElapsedEventHandler (timer_Elapsed);
        }

        void timer_Elapsed (object sender, Timers.ElapsedEventArgs e)
        {
            // Stopped first so that one pause yields exactly one SearchRequest rather than one
            // every 1300 ms.
            timer.Stop ();

            ApplicationManager.OSManager.RunOnMainThread (() =>
            {
                if (SearchRequest != null)
                {
                    // Cleared here so the next drop below three characters raises one ResetRequest
                    // again.
                    lastRequestWasReset = false;
                    SearchRequest.Invoke (this, new SearchArgs (this.Text));
                }
            });
        }

        private void SearchBox_AfterTextChanged (object sender, global::Android.Text.AfterTextChangedEventArgs e)
        {
            this.HandleInput ();
        }

        public bool OnKey (View v, [global::Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            this.HandleInput ();

            // Returning false leaves the key unconsumed, so EditText still processes it and
            // AfterTextChanged also fires; HandleInput may run twice per key, which only restarts
            // the timer.
            return false;
        }

        private void HandleInput ()
        {
            // Three or more characters start the debounce; fewer cancel any pending search and
            // raise at most one reset, and a second reset in a row is skipped.
            if (this.Text.Count<char> () >= 3)
            {
                timer.Stop ();
                timer.Start ();
            }
            else
            {
                timer.Stop ();

                if (this.ResetRequest != null)
                {
                    if (lastRequestWasReset == false)
                    {
                        lastRequestWasReset = true;
                        ResetRequest (this);
                    }
                }
            }
        }
    }
}

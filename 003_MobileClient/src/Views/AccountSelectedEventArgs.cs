/*
 * Carries a chosen account's view model to event handlers as event data.
 */
using System;

using MobileClient.ViewModels;

namespace MobileClient.Views
{
    public class AccountSelectedEventArgs : EventArgs
    {
        public AccountSelectedEventArgs(AccountViewModel account)
        {
            Account = account;
        }

        public AccountViewModel Account { get; }
    }
}

/*
 * Read-only event data raised by PlatformDispatcher.TriggerUserKeyUpdated; the Key array is kept
 * as passed in, not copied.
 */
using System;

namespace MobileClient
{
    public class UserKeyChangedEventArgs : EventArgs
    {
        public UserKeyChangedEventArgs(string account, string username, byte[] key)
        {
            Account = account;
            Username = username;
            Key = key;
        }
        
        public string Account { get; }
        public string Username { get; }
        public byte[] Key { get; }
    }
}

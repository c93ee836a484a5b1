/*
 * Event data for an added user: a username, a pass key and private key bytes. The array is stored
 * as given.
 */
using System;

namespace MobileClient
{
    public class UserAddedEventArgs : EventArgs
    {
        public UserAddedEventArgs(string username, string passKey, byte[] privateKey)
        {
            Username = username;
            PassKey = passKey;
            PrivateKey = privateKey;
        }

        public string Username { get; }
        public string PassKey { get; }
        public byte[] PrivateKey { get; }
    }
}

/*
 * Event data carrying the Uri of an opened universal link.
 */
using System;

namespace MobileClient
{
    public class UniversalLinkOpenedEventArgs : EventArgs
    {
        public UniversalLinkOpenedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }
}

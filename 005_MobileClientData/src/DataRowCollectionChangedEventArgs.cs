using System;

namespace MobileClient.Data
{
    /// <summary>
    /// Provides data about changes in a DataRowCollection.
    /// </summary>
    public class DataRowCollectionChangedEventArgs : EventArgs
    {
    }
}

using System;

namespace MobileClient.Annotations
{
    /// <summary>
    /// Specifies the type of the collection access.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Specifies no access to contents of the collection.
        /// </summary>
        None = 0,

        /// <summary>
        /// Specifies read access to collection contents.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Specifies ability to both perform read and modify operations on collection contents.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Specifies ability to perform read and destructive modifications on contents of the collection or
        /// the collection instance itself. This includes such modifications as AddRange and Clear operations.
        /// </summary>
        UpdatedContent = 2 | 4,
    }
}

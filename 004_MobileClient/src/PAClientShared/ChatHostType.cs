namespace PAClientShared
{
    /// <summary>
    /// Where a chat control sits: a topic's chat, or the comments of a file.
    /// </summary>
    public enum ChatHostType
    {
        Chat,
        TOPIC_LEVEL,
        FILE_LEVEL,
    }
}

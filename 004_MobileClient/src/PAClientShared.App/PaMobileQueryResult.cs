namespace PAClientShared
{
    /// <summary>
    /// A search result or notification as the app lists it; picking it opens its message.
    /// </summary>
    public class PaMobileQueryResult : PaQueryResultEntry
    {
        public PaMobileQueryResult(PaQueryResultEntry entry)
        {
            paqre_AppID = entry.paqre_AppID;
            paqre_TopicID = entry.paqre_TopicID;
            paqre_SourceMsgID = entry.paqre_SourceMsgID;
            paqre_CircleName = entry.paqre_CircleName;
            paqre_TopicName = entry.paqre_TopicName;
            paqre_FromName = entry.paqre_FromName;
            paqre_Text = entry.paqre_Text;
            paqre_SentUTC = entry.paqre_SentUTC;
            paqre_Dismissed = entry.paqre_Dismissed;
        }

        /// <summary>
        /// Makes the message's circle and topic current and asks for them to be shown at the message.
        /// </summary>
        public void NagivateToMessage()
        {
            MobileClient.Views.Search.NagivateToMessage(this);
        }
    }
}

namespace MobileClient.Controls.CCV4
{
    public enum EntryTypeEnum
    {
        Basic,
        Divider,
    }

    /// <summary>
    /// One row of the chat control: a message (MessageType 100 markup text, 101 an image in
    /// Base64Data) or a day divider whose text is MarkupText. The message cache fills these.
    /// </summary>
    public class ChatEntryForJS
    {
        public string MsgID { get; set; }

        public string MarkupText { get; set; }

        public string Base64Data { get; set; }

        public int MessageType { get; set; }

        public EntryTypeEnum ClientEntryType { get; set; }

        public string avatarPath { get; set; }

        public string UserName { get; set; }

        public string MessageHeaderDateTime { get; set; }
    }
}

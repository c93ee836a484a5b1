namespace MessagesPCL
{
    /// <summary>
    /// Message types as the ints that chat entries carry: callers both cast them to int and
    /// compare them with an int, so they are constants, not an enum.
    /// </summary>
    public static class MessageTypes
    {
        public const int TextMessage = 100;
        public const int ImagMessageBase64Encoded = 101;
    }
}

namespace PAClientShared
{
    /// <summary>
    /// The outcome of an engine operation: Result, and the text shown to the user.
    /// </summary>
    public class dtoResult
    {
        public bool Result { get; set; }
        public string MessageText { get; set; } = string.Empty;
    }
}

namespace MobileClient.Core.Documents
{
	/// <summary>
	/// A document kept in the app's files, ready to hand to another app.
	/// </summary>
	public class Document
	{
		public string FilePath { get; set; }
		public string MimeType { get; set; }
	}
}

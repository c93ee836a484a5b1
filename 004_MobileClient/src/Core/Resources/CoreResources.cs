/*
 * Supplies the fixed English texts of the screens as static read-only properties. Each property
 * returns the same literal on every read, with no lookup by language, so a change to any text here
 * shows on every screen that reads it.
 */
namespace MobileClient.Core.Resources
{
	/// <summary>
	/// The texts the screens show.
	/// </summary>
	public static class CoreResources
	{
		/// <summary>
		/// Member names keep their mixed casing as they stand, so callers must use the exact name,
		/// as in CoreResources.addnew or CoreResources.OK.
		/// </summary>
		public static string addnew => "Add new";
		public static string cancel => "Cancel";
		public static string confirm => "Confirm";
		public static string delete => "Delete";
		public static string edit => "Edit";
		public static string FieldNoValue => "(no value)";
		public static string ResetConfig => "Reset configuration";
		public static string resetapp => "Reset application";
		public static string today => "Today";
		public static string month => "Month";
		public static string day => "Day";
		public static string yes => "Yes";
		public static string no => "No";
		public static string entersearch => "Enter search text";
		public static string supersearch => "Search";
		public static string synchronization => "Synchronization";
		public static string synchronize => "Synchronize";
		public static string settings => "Settings";
		public static string appoverview => "Show application overview";
		public static string productkey => "Product key";
		public static string username => "User name";
		public static string password => "Password";
		public static string passwordorusernamewrong => "The user name or the password is wrong.";
		public static string DocumentOpen => "Open";
		public static string DocumentReload => "Reload";
		public static string OK => "OK";
		public static string Report => "Report";
		public static string Logout => "Logout";
		public static string ViewErrorNotification => "This view could not be shown.";
	}
}

/*
 * Selects between a row's new and old value versions.
 */
namespace MobileClient.Data
{
	public enum RowVersion
	{
		New,
		Old
	}
}

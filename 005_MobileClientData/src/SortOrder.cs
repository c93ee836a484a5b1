/*
 * Sort direction for ordering, with None for unsorted.
 */
namespace MobileClient.Data
{
	public enum SortOrder
	{
		None,
		Asc,
		Desc
	}
}

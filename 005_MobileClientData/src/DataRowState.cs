/*
 * Lists the change states a data row can be in, from Detached to Modified.
 */
namespace MobileClient.Data
{
	public enum DataRowState
	{
		Detached,
		Unchanged,
		Added,
		Deleted,
		Modified
	}
}

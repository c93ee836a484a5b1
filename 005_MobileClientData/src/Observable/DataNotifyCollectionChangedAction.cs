/*
 * Kinds of change that a collection-changed notification can describe.
 */
namespace MobileClient.Data.Observable
{
	public enum DataNotifyCollectionChangedAction
	{
		Add,
		Replace,
		Reset
	}
}

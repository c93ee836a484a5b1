/*
 * Event data holding a nullable tab index that is set once at construction.
 */
using System;

namespace MobileClient.Android
{
	public class TabBarSelectionChangedEventArgs : EventArgs
	{
		public int? Index
		{
			get;
			private set;
		}

		public TabBarSelectionChangedEventArgs (int? index)
		{
			this.Index = index;
		}
	}
}

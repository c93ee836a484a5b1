using System;
using System.Collections.Generic;
using Android.Views;

namespace MobileClient.Android
{
	/// <summary>
	/// The action of each menu item an activity or fragment added.
	/// </summary>
	public class MenuActions
	{
		readonly Dictionary<IMenuItem, Action<IMenuItem>> actions = new Dictionary<IMenuItem, Action<IMenuItem>>();

		public Action<IMenuItem> this[IMenuItem item]
		{
			get { return actions.TryGetValue(item, out var action) ? action : null; }
			set { actions[item] = value; }
		}

		/// <summary>
		/// Runs the item's action; false when the item has none here.
		/// </summary>
		public bool Invoke(IMenuItem item)
		{
			var action = this[item];
			if (action == null)
				return false;
			action(item);
			return true;
		}
	}
}

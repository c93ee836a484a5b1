using System;
using Talnolio.Common;

namespace MobileClient.Core
{
	/// <summary>
	/// A filter a list offers: its caption and the SQL condition (over the table's columns) it
	/// puts on the rows; without one it shows every row.
	/// </summary>
	public class Filter
	{
		public string Caption { get; set; }
		public string Where { get; set; }
	}

	/// <summary>
	/// Runs its action once, the given milliseconds after the last Restart.
	/// </summary>
	public class CoreDelayTimer : DelayTimer
	{
		public CoreDelayTimer(Action action, int delay)
			: base(action, delay)
		{
		}
	}
}

using MobileClient.Core.Controllers.Abstract;
using MobileClient.Data;

namespace MobileClient.Core.Fields
{
	/// <summary>
	/// A cell range of a dashboard's grid: from its 1-based Column and Row, Width columns and
	/// Height rows.
	/// </summary>
	public class DashboardContainerField
	{
		public string FieldName { get; set; }
		public int Column { get; set; }
		public int Row { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
	}

	/// <summary>
	/// A configured view shown in a dashboard's container (DashContainer, or else the container
	/// named FieldName).
	/// </summary>
	public class DashboardViewField
	{
		readonly Controller dashboard;

		internal DashboardViewField(Controller dashboard, string fieldName, string dashContainer)
		{
			this.dashboard = dashboard;
			FieldName = fieldName;
			DashContainer = dashContainer;
		}

		/// <summary>The name of the view shown.</summary>
		public string FieldName { get; private set; }
		public string DashContainer { get; private set; }

		public Controller CreateTargetController()
		{
			return dashboard.AppManager.CreateController(FieldName);
		}

		/// <summary>
		/// The target shows what it opens through the dashboard's handler (until its own screen
		/// sets one); the dashboard's parts take no row.
		/// </summary>
		public void InitTargetController(Controller target, DataRow row)
		{
			target.ActionHandler = dashboard.ActionHandler;
		}
	}
}

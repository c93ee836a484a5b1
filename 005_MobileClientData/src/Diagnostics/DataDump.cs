/*
 * Builds a multi-line text dump of a DataRow for diagnostics. It writes the row's state and parent
 * table first. If the row has a table, it then writes one named line per column of that table;
 * otherwise it writes one line per positional value up to Count.
 */
using System;
using System.Text;

namespace MobileClient.Data.Diagnostics
{
	public static class DataDump
	{
		public static String Dump(DataRow row)
		{
			if (row == null)
				return "(null)";

			var sb = new StringBuilder();

			sb.AppendLine(String.Format("State: {0}", row.State));
			sb.AppendLine(String.Format("ParentTable: {0}", row.ParentTable));

			if (row.ParentTable != null)
			{
				foreach (DataColumn column in row.ParentTable.Columns)
					sb.AppendLine(String.Format("Column: {0} = {1}", column.ColumnName, row[column]));
			}
			else
			{
				for (int i = 0; i < row.Count; i++)
					sb.AppendLine(String.Format("Value: {0}", row[i]));
			}

			return sb.ToString();
		}
	}
}

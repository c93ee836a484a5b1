/*
 * Describes editors for the columns of a data row. IEditor reads and writes a value, and the
 * sub-interfaces add what a view needs to show it: keyboard layout, text mode, decimals or date
 * mode. FieldEditor reads and writes by column name and converts values to the column's data type
 * on write. The concrete editors only add their display settings.
 */
using System;
using System.Globalization;
using MobileClient.Data;

namespace MobileClient.Core.Fields.Editors
{
	/// <summary>
	/// Reads and writes one value of a row; the platform shows it with a view of its kind
	/// (ITextEditor, INumberEditor, IDateEditor, IYesNoEditor).
	/// </summary>
	public interface IEditor
	{
		string Caption { get; }
		object GetValue(DataRow row);
		void SetValue(DataRow row, object value);
	}

	public interface ITextEditor : IEditor
	{
		TextEditorKeyboardLayout KeyboardLayout { get; }
		TextEditorType EditorType { get; }
	}

	public interface INumberEditor : IEditor
	{
		int Decimals { get; }
	}

	public interface IDateEditor : IEditor
	{
		DateEditorType EditorType { get; }
	}

	public interface IYesNoEditor : IEditor
	{
	}

	public enum TextEditorKeyboardLayout
	{
		Default,
		Email,
		Phone,
		Url,
		Number
	}

	public enum TextEditorType
	{
		Normal,
		Multiline
	}

	public enum DateEditorType
	{
		DateTime,
		Date,
		Time
	}

	/// <summary>
	/// Edits one column. SetValue stores the value in the column's type (an empty text as null).
	/// </summary>
	public abstract class FieldEditor : IEditor
	{
		protected FieldEditor(string caption, string column)
		{
			Caption = caption;
			Column = column;
		}

		public string Caption { get; private set; }
		public string Column { get; private set; }

		public object GetValue(DataRow row)
		{
			// Reads the stored value as is. Only SetValue converts.
			return row[Column];
		}

		public void SetValue(DataRow row, object value)
		{
			// The target type comes from the row's table column, so one editor serves any table
			// that has a column of this name.
			var converted = ToColumnType(value, row.ParentTable.Columns[Column].DataType);
			// The row is written only when the converted value differs, so assigning the current
			// value leaves the row untouched.
			if (!Equals(converted, row[Column]))
				row[Column] = converted;
		}

		static object ToColumnType(object value, DataType type)
		{
			// Null or an empty string always becomes null, whatever the column type. Other values
			// are converted with the invariant culture: "1.5" for a Real column gives 1.5, "abc"
			// for an Integer column throws FormatException, and the double 2.5 for an Integer
			// column gives 2, because halves round to even.
			if (value == null || value as string == "")
				return null;
			switch (type)
			{
				case DataType.Text:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				case DataType.Integer:
					return Convert.ToInt64(value, CultureInfo.InvariantCulture);
				case DataType.Real:
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case DataType.DateTime:
					return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
				case DataType.Bool:
					return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
				// Column types not listed here keep the value unconverted.
				default:
					return value;
			}
		}
	}

	public class TextFieldEditor : FieldEditor, ITextEditor
	{
		public TextFieldEditor(string caption, string column, TextEditorKeyboardLayout keyboardLayout, bool multiline)
			: base(caption, column)
		{
			KeyboardLayout = keyboardLayout;
			// Multiline when the flag is set, otherwise Normal.
			EditorType = multiline ? TextEditorType.Multiline : TextEditorType.Normal;
		}

		public TextEditorKeyboardLayout KeyboardLayout { get; private set; }
		public TextEditorType EditorType { get; private set; }
	}

	public class NumberFieldEditor : FieldEditor, INumberEditor
	{
		public NumberFieldEditor(string caption, string column, int decimals)
			: base(caption, column)
		{
			Decimals = decimals;
		}

		public int Decimals { get; private set; }
	}

	public class DateFieldEditor : FieldEditor, IDateEditor
	{
		public DateFieldEditor(string caption, string column, DateEditorType editorType)
			: base(caption, column)
		{
			EditorType = editorType;
		}

		public DateEditorType EditorType { get; private set; }
	}

	public class YesNoFieldEditor : FieldEditor, IYesNoEditor
	{
		public YesNoFieldEditor(string caption, string column)
			: base(caption, column)
		{
		}
	}
}

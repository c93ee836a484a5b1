/*
 * Edits one row of the controller. For each core editor a matching Android editor is created,
 * loaded from Row, and added to a table. Confirm writes every editor back into Row and dismisses.
 * Cancel dismisses without writing, which leaves Row as it was.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Activities.Editors;
using MobileClient.Core.Controllers;

namespace MobileClient.Android.Dialogs
{
	public class EditFieldDialog : ControllerDialog<EditFieldController>
	{
		#region Fields

		/// <summary>
		/// Holds only the editors that were shown, in table order. OnButton1Click writes them back
		/// in this order.
		/// </summary>
		private List<AndroidEditor> androidEditors = new List<AndroidEditor>();

		#endregion


		#region Implementation of Android.Support.V4.App.Fragment

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.dialog_current_editor, null);
			TableLayout table = view.FindViewById<TableLayout>(Resource.Id.table);

			foreach (var editor in this.Controller.Editors)
			{
				AndroidEditor androidEditor = null;

				// These checks are independent, not else-if. For an editor implementing several
				// interfaces, the last matching check wins; for example, INumberEditor wins over
				// ITextEditor.
				if (editor is Core.Fields.Editors.ITextEditor)
					androidEditor = new Activities.Editors.TextEditor(this.Activity, (Core.Fields.Editors.ITextEditor)editor);
				if (editor is Core.Fields.Editors.IYesNoEditor)
					androidEditor = new YesNoEditor(this.Activity, (Core.Fields.Editors.IYesNoEditor)editor);
				if (editor is Core.Fields.Editors.IDateEditor)
					androidEditor = new DateTimeEditor(this.Activity, (Core.Fields.Editors.IDateEditor)editor);
				if (editor is Core.Fields.Editors.INumberEditor)
					androidEditor = new NumberEditor(this.Activity, (Core.Fields.Editors.INumberEditor)editor);

				// Editors matching none of the four interfaces are neither shown nor written back.
				if (androidEditor != null)
				{
					androidEditor.ReadValue(this.Controller.Row);

					// Date editors are added directly without a caption row. Every other editor is
					// wrapped in an item_current_editor row labelled with editor.Caption.
					if (editor is Core.Fields.Editors.IDateEditor)
					{
						table.AddView(androidEditor.View);
						this.androidEditors.Add(androidEditor);
					}
					else
					{
						// Passing the table with attachToRoot false applies the table's layout
						// parameters without attaching the row. The row is attached explicitly
						// below.
						View editorRow = inflater.Inflate(Resource.Layout.item_current_editor, table, false);
						TextView caption = editorRow.FindViewById<TextView>(Resource.Id.text_caption);
						ViewGroup editorContainer = editorRow.FindViewById<ViewGroup>(Resource.Id.container);
						caption.Text = editor.Caption;
						editorContainer.AddView(androidEditor.View);
						table.AddView(editorRow);
						this.androidEditors.Add(androidEditor);
					}
				}
			}

			return this.CreateDialogView(inflater, view, Core.Resources.CoreResources.confirm, Core.Resources.CoreResources.cancel);
		}

		#endregion


		#region BaseDialog overrides

		protected override void OnButton1Click()
		{
			foreach (var androidEditor in this.androidEditors)
				androidEditor.WriteValue(this.Controller.Row);

			this.Dismiss();
		}

		protected override void OnButton2Click()
		{
			this.Dismiss();
		}

		#endregion
	}
}

using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Data;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A list of documents (a ListController); a row opens in its "detail" view, a
	/// DocumentPreviewController, and the copies kept on the phone can be deleted.
	/// </summary>
	public class DocumentListController : ListController
	{
		public DocumentListController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			DeleteDocumentCommand = new Command<DataRow>(row =>
			{
				ApplicationManager.OSManager.DeleteFile(DocumentPreviewController.GetFilePath(AppManager, View, row));
				Reload();
			}, DocumentExists);
		}

		/// <summary>Deletes the row's kept copy.</summary>
		public Command DeleteDocumentCommand { get; private set; }

		/// <summary>Whether the row's document is kept on the phone.</summary>
		public bool DocumentExists(DataRow row)
		{
			return row != null && ApplicationManager.OSManager.FileExists(DocumentPreviewController.GetFilePath(AppManager, View, row));
		}

		protected override Controller CreateDetailController(DataRow row, bool isNew)
		{
			var detail = View.Get<string>("detail");
			return detail == null ? null : new DocumentPreviewController(AppManager, AppManager.Configuration.GetView(detail), row);
		}
	}
}

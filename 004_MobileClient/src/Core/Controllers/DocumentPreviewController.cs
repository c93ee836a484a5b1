using System;
using System.IO;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Core.Documents;
using MobileClient.Data;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A document of the records server, kept in the application's Documents folder as
	/// ID/NAME (NAME: the row's "title" column). The row's "mimetype" column gives its type.
	/// </summary>
	public class DocumentPreviewController : Controller
	{
		readonly DataRow row;

		public DocumentPreviewController(ApplicationManager appManager, MobileView view, DataRow row)
			: base(appManager, view)
		{
			this.row = row;
			CaptionRow1 = Convert.ToString(row[view.Get("title", "id")]);
			OpenDocumentCommand = new Command(async () =>
			{
				try
				{
					var document = new Document { FilePath = await LoadDocumentAsync(false), MimeType = (string)row["mimetype"] };
					ActionHandler.ShowDocument(document);
				}
				catch (Exception ex)
				{
					AppManager.ErrorService.ShowException(ex);
				}
			});
		}

		/// <summary>Hands the document, fetched first if need be, to the platform's ShowDocument.</summary>
		public Command OpenDocumentCommand { get; private set; }

		/// <summary>
		/// The kept copy's path; the document is fetched from the server when there is none, or
		/// with reload.
		/// </summary>
		public async Task<string> LoadDocumentAsync(bool reload)
		{
			var path = GetFilePath(AppManager, View, row);
			var os = ApplicationManager.OSManager;
			if (reload || !os.FileExists(path))
			{
				var data = await AppManager.Server.GetDocumentAsync((string)row["id"]).ConfigureAwait(false);
				os.CreateDirectory(Path.GetDirectoryName(path));
				using (var file = os.OpenFile(path, FileMode.Create, FileAccess.Write))
					await file.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
			}
			return path;
		}

		internal static string GetFilePath(ApplicationManager appManager, MobileView view, DataRow row)
		{
			var id = Path.GetFileName((string)row["id"]);
			var name = Path.GetFileName(Convert.ToString(row[view.Get("title", "id")]));
			var os = ApplicationManager.OSManager;
			return os.CombinePath(os.GetAppPath(appManager.Application, ApplicationPath.Documents), id, string.IsNullOrEmpty(name) ? id : name);
		}
	}
}

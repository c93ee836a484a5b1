/*
 * Declares what a platform must supply so the core can drive its screens. The abstract base
 * implements the interface with abstract members only, so a platform subclasses it and must
 * override every one.
 */
using System;
using System.Threading.Tasks;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Documents;
using MobileClient.Core.Tasks;

namespace MobileClient.Core
{
	/// <summary>
	/// The platform's side of navigation: the core asks it to show controllers, go back and show
	/// documents or blocking tasks.
	/// </summary>
	public interface IActionHandler
	{
		void ShowController(Controller controller);
		/// <summary>
		/// This overload and HideController both take a dashboard container name next to the
		/// controller.
		/// </summary>
		void ShowController(Controller controller, string dashboardContainer);
		void HideController(Controller controller, string dashboardContainer);
		void GoBack();
		void ShowDocument(Document document);
		/// <summary>
		/// A document can be shown alone or tied to a controller by id, optionally together with a
		/// ViewController.
		/// </summary>
		void ShowDocumentForControllerId(Document doc, string controllerId);
		void ShowDocumentForControllerId(Document doc, string controllerId, ViewController viewController);
		/// <summary>
		/// Receives the task and an ITaskResult. HideBlockingTaskAsync is the matching call that
		/// removes the blocking display.
		/// </summary>
		Task ShowBlockingTaskAsync(Task task, ITaskResult taskResult);
		Task HideBlockingTaskAsync();
		/// <summary>
		/// The photo is delivered by calling completion with the image bytes, not by returning
		/// them. The file type, a size limit in megabytes and the input source are passed along.
		/// </summary>
		void TakePhoto(Action<byte[]> completion, FileshareImageType imageExtensionType, float maxImageSizeInMB, PhotoInputSourceType inputSourceType);
	}

	public abstract class ActionHandlerBase : IActionHandler
	{
		public abstract void ShowController(Controller controller);
		public abstract void ShowController(Controller controller, string dashboardContainer);
		public abstract void HideController(Controller controller, string dashboardContainer);
		public abstract void GoBack();
		public abstract void ShowDocument(Document document);
		public abstract void ShowDocumentForControllerId(Document doc, string controllerId);
		public abstract void ShowDocumentForControllerId(Document doc, string controllerId, ViewController viewController);
		public abstract Task ShowBlockingTaskAsync(Task task, ITaskResult taskResult);
		public abstract Task HideBlockingTaskAsync();
		public abstract void TakePhoto(Action<byte[]> completion, FileshareImageType imageExtensionType, float maxImageSizeInMB, PhotoInputSourceType inputSourceType);
	}
}

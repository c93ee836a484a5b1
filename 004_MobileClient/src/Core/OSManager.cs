using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MobileClient.Core
{
	/// <summary>
	/// The platform's files, images, device details and main thread. The file and folder work the
	/// core does itself has System.IO defaults; a platform overrides what it does its own way.
	/// </summary>
	public abstract class OSManager
	{
		/// <summary>The folder that holds the app's own data.</summary>
		public abstract string GetBasePath();

		/// <summary>An application's folder: Root is GetBasePath/ID, the others folders below it.</summary>
		public virtual string GetAppPath(MCApplication application, ApplicationPath path)
		{
			if (application == null)
				throw new ArgumentNullException("application");

			var root = CombinePath(GetBasePath(), application.ID);
			return path == ApplicationPath.Root ? root : CombinePath(root, path.ToString());
		}

		public abstract object GetImageAsset(string name);
		public abstract object GetImageFile(string path);
		public abstract object GetImageBlob(byte[] data);
		public abstract object GetColor(string colorString);
		public abstract string GetMachineType();
		public abstract string GetMachineIdentifier();
		public abstract string GetMachineName();
		public abstract TaskScheduler GetMainTaskScheduler();
		public abstract bool IsTablet { get; }
		public abstract DisplayOrientation Orientation { get; }
		public abstract string ClientVersion { get; }
		public abstract string OsVersion { get; }
		public abstract long FileSize(string path);
		public abstract void ClearDirectory(string path);
		public abstract bool DirectoryExists(string path);
		public abstract Stream DownloadFile(Uri uri);
		public abstract void Sleep(TimeSpan timeout);
		public abstract string GetTimeZoneId();
		public abstract byte[] GetMD5(byte[] data);
		public abstract string[] GetDirectories(string path);
		public abstract string[] GetFiles(string path);
		public abstract string[] GetFilesRecursive(string path);
		public abstract byte[] GetFileData(string path);
		public abstract Task<byte[]> GetFileDataAsync(string path);

		public virtual Stream OpenFile(string path, FileMode fileMode, FileAccess fileAccess)
		{
			return File.Open(path, fileMode, fileAccess);
		}

		public virtual void DeleteFile(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		public virtual bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public virtual void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public virtual void DeleteDirectory(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}

		public virtual string CombinePath(string path, params string[] segments)
		{
			return segments.Aggregate(path, Path.Combine);
		}

		public virtual void ConsoleWriteLine(string value)
		{
			Console.WriteLine(value);
		}

		/// <summary>
		/// Runs the action on the main thread: at once when already there, else queued to the main
		/// scheduler.
		/// </summary>
		public virtual void RunOnMainThread(Action action)
		{
			var scheduler = GetMainTaskScheduler();
			if (TaskScheduler.Current == scheduler)
				action();
			else
				Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}

		/// <summary>
		/// Runs the continuation on the main thread once the task has ended, however it ended.
		/// </summary>
		public Task ContinueWith<T>(Task<T> task, Action<Task<T>> continuation)
		{
			return task.ContinueWith(continuation, GetMainTaskScheduler());
		}
	}
}

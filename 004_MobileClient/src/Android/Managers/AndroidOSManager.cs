/*
 * Adapts the core OSManager to Android: file and directory access goes through System.IO, images
 * load as Android drawables, and device facts come from Build, the package manager, settings and
 * the current configuration. Paths are rooted in the app's internal files directory. Temporary
 * paths move to the external cache when one exists, with the application ID as a subfolder.
 * Several members need AndroidApplication.ApplicationInstance or
 * AndroidSystemManager.CurrentActivity to be set before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Net;
using MobileClient.Core;
using MobileClient.Core.Model;
using Android.Graphics.Drawables;
using System.Reflection;
using Android.Content.Res;
using Java.Util;
using System.Threading;
using Android.Runtime;
using System.Security.Cryptography;
using Resco;
using Resco.Controls.CommonControls;
using System.Net;
using FileMode = MobileClient.Core.FileMode;
using FileAccess = MobileClient.Core.FileAccess;

namespace MobileClient.Android.Managers
{
	class AndroidOSManager : OSManager
	{
		public override string GetBasePath()
		{
			// The app's private internal files directory, where Xamarin.Android's Personal folder
			// pointed (since .NET 8 Personal is $HOME/Documents).
			return AndroidApplication.ApplicationInstance.FilesDir.AbsolutePath;
		}

		public override string GetAppPath(MCApplication application, ApplicationPath path)
		{
			if (path == ApplicationPath.Temp)
			{
				// Example: an external cache at /data/cache and application ID 42 give
				// /data/cache/42/Documents; with no external cache the base rule applies.
				var externalStorage = AndroidSystemManager.CurrentActivity.ExternalCacheDir;
				if (externalStorage != null)
					return Path.Combine(externalStorage.AbsolutePath, application.ID, "Documents");
			}
			return base.GetAppPath(application, path);
		}

		public override Stream OpenFile(string path, FileMode fileMode, FileAccess fileAccess)
		{
			return File.Open(path, fileMode, fileAccess);
		}

		public override void DeleteFile(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		public override bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public override long FileSize(string path)
		{
			return new FileInfo(path).Length;
		}

		public override void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public override void DeleteDirectory(string path)
		{
			// Any failure, even part way through, is reported through the error service and
			// swallowed, so callers get no exception and may be left with a partly deleted tree.
			try
			{
				if (Directory.Exists(path))
				{					
					// Files go first and subdirectories recurse before the final Delete, because
					// Directory.Delete without the recursive flag throws on a directory that still
					// has entries.
					foreach (string filename in Directory.GetFiles(path))
					{
						DeleteFile(Path.Combine(path, filename));
					}
					foreach (string dirName in Directory.GetDirectories(Path.Combine(path)))
					{
						DeleteDirectory(Path.Combine(path, dirName));
					}
					Directory.Delete(path);
				}
			}
			catch (System.Exception ex)
			{
				ServiceLocator.ErrorService.ShowException(ex);
			}
		}

		/// <summary>
		/// Empties the directory the same way as DeleteDirectory but keeps the directory itself;
		/// errors are reported and swallowed in the same way.
		/// </summary>
		public override void ClearDirectory(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					foreach (string filename in Directory.GetFiles(path))
					{
						DeleteFile(Path.Combine(path, filename));
					}
					foreach (string dirName in Directory.GetDirectories(Path.Combine(path)))
					{
						DeleteDirectory(Path.Combine(path, dirName));
					}
				}
			}
			catch (System.Exception ex)
			{
				ServiceLocator.ErrorService.ShowException(ex);
			}
		}

		public override bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public override Stream DownloadFile(System.Uri uri)
		{
			// The returned stream is open on the response, and the caller must dispose it.
			var wc = new WebClient();
			return wc.OpenRead(uri);
		}

		public override string GetMachineType()
		{
			return IsTablet ? "androidtablet" : "androidphone";
		}

		public override string GetMachineIdentifier()
		{
			// Uses the ANDROID_ID value from the secure settings as the machine identifier.
			return global::Android.Provider.Settings.Secure.GetString(AndroidApplication.ApplicationInstance.ContentResolver, global::Android.Provider.Settings.Secure.AndroidId);
		}

		public override string GetMachineName()
		{
			return Build.Manufacturer + " " + Build.Model;
		}

		/// <summary>
		/// Caches decoded drawables by file path for GetImageFile only. Entries are never removed,
		/// and a path whose decode gave null is stored as null and returned as null later without
		/// retrying.
		/// </summary>
		Dictionary<string, Drawable> imageCache = new Dictionary<string, Drawable>();
		public override object GetImageAsset(string name)
		{
			if (name == null)
				return null;

			// App-specific drawables use the "telsabex_" prefix; for "logo" this looks up
			// telsabex_logo, then default_logo.
			var resourceName = string.Format("{0}{1}", "telsabex_", name);
			// Drawable IDs are read by reflection from the public static fields of the generated
			// Resource.Drawable class; when neither name exists, the method returns null.
			FieldInfo res = typeof(Resource.Drawable).GetField(resourceName, BindingFlags.Static | BindingFlags.Public);
			if (res == null)
			{
				var resourceNameDefault = string.Format("{0}{1}", "default_", name);
				res = typeof(Resource.Drawable).GetField(resourceNameDefault, BindingFlags.Static | BindingFlags.Public);
			}

			if (res != null)
			{
				int resourceId = (int)res.GetValue(null);

				return AndroidSystemManager.CurrentActivity.Resources.GetDrawable(resourceId);
			}
			return null;
		}

		public override object GetImageFile(string path)
		{
			if (path == null)
				return null;
			
			// An exception while decoding yields null and, unlike a null decode result, is not
			// cached.
			try
			{
				Drawable draw;
				if (!imageCache.TryGetValue(path, out draw))
				{
					draw = Drawable.CreateFromPath(path);
					imageCache[path] = draw;
				}
				return draw;
			}
			catch (Exception)
			{
			}
			return null;
		}

		public override object GetImageBlob(byte[] data)
		{
			if (data == null)
				return null;

			using (var stream = new MemoryStream(data))
			{
				// CreateFromStream reads the stream before the using block disposes it; "image" is
				// only the source name passed along.
				return Drawable.CreateFromStream(stream, "image");
			}
		}

		public override string CombinePath(string path, params string[] segments)
		{
			if (path == null)
				throw new ArgumentNullException("path");

			// Segments are folded left to right, so CombinePath("a", "b", "c") gives a/b/c. As
			// with Path.Combine, a rooted segment replaces everything before it, and a null
			// segment throws.
			var queue = new Queue<string>(segments);
			while (queue.Count > 0)
				path = Path.Combine(path, queue.Dequeue());
			return path;
		}

		public override TaskScheduler GetMainTaskScheduler()
		{
			return AndroidApplication.MainTaskScheduler;
		}

		public override void Sleep(TimeSpan timeout)
		{
			Thread.Sleep(timeout);
		}

		public override bool IsTablet
		{
			get { return AndroidApplication.IsTabletMode; }
		}

		public override object GetColor(string colorString)
		{
			return ColorManager.GetColor(colorString);
		}

		public override string GetTimeZoneId()
		{
			return Java.Util.TimeZone.Default.ID;
		}

		public override void ConsoleWriteLine(string value)
		{
			Console.WriteLine(value);
		}

		public override DisplayOrientation Orientation
		{
			get
			{
				// Only Landscape maps to Landscape; Portrait and any other value, such as
				// undefined, report Portrait.
				switch (AndroidApplication.ApplicationInstance.Resources.Configuration.Orientation)
				{
					case global::Android.Content.Res.Orientation.Landscape:
						return DisplayOrientation.Landscape;
				}
				return DisplayOrientation.Portrait;
			}
		}

		public override string ClientVersion
		{
			get
			{
				var packageName = AndroidApplication.ApplicationInstance.PackageName;
				var packageInfo = AndroidApplication.ApplicationInstance.PackageManager.GetPackageInfo(packageName, 0);

				// Example: version name 2.3 and version code 41 give "2.3 (41)".
				return string.Format("{0} ({1})", packageInfo.VersionName, packageInfo.VersionCode);
			}
		}

		public override string OsVersion
		{
			get 
			{ 
				return Build.VERSION.Release; 
			}
		}

		public override byte[] GetMD5(byte[] data)
		{
			using (var md5 = MD5.Create())
			{
				return md5.ComputeHash(data);
			}
		}

		public override string[] GetDirectories(string path)
		{
			return Directory.EnumerateDirectories(path).ToArray();
		}

		public override string[] GetFiles(string path)
		{
			return Directory.EnumerateFiles(path).ToArray();
		}

		public override string[] GetFilesRecursive(string path)
		{
			return Directory.EnumerateFiles(path, "", SearchOption.AllDirectories).ToArray();
		}

		public override byte[] GetFileData(string path)
		{
			return File.ReadAllBytes(path);
		}

		public override async Task<byte[]> GetFileDataAsync(string path)
		{
			// Start queues the read on the current task scheduler, and awaiting the task returns
			// the bytes; read errors surface from the await.
			var task = new Task<byte[]>(() => { return File.ReadAllBytes(path); });
			task.Start();

			return await task;
		}
	}
}

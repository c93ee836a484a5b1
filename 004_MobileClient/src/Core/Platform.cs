using System;
using System.Threading.Tasks;

namespace MobileClient.Core
{
	/// <summary>
	/// Creates the platform's managers; ApplicationManager.Init asks it once per process.
	/// </summary>
	public interface IPlatformFactory
	{
		OSManager CreateOSManager();
		SystemManagerBase CreateSystemManager();
		ISecurityManager CreateSecurityManager();
		ILocationManager CreateLocationManager();
		IDeviceDebugger CreateDeviceDebugger();
		/// <summary>Registers the platform's services (message box, error notification) in the InstanceFactory.</summary>
		void RegisterServices();
	}

	/// <summary>
	/// Hands phone actions (call, web, mail, map, calendar) to the platform's own apps.
	/// </summary>
	public abstract class SystemManagerBase
	{
		public abstract void Call(string display, string number);
		public abstract void WWW(string www);
		public abstract void SMS(string recipient, string message);
		public abstract void Mail(string subject, string body, string[] to, string[] cc, string[] bcc, AttachmentData[] attachments = null);
		public abstract void Map(string address);
		public abstract void Map(MapCoordinate coordinate, string address);
		public abstract void Directions(MapCoordinate coordinate, string address);
		public abstract bool CreateCalendarEvent(CalendarSync calendarSync);
	}

	public interface ISecurityManager
	{
		string this[string key] { get; set; }
		bool KeyExists(string key);
		bool SetValueForKey(string key, string value);
		string ValueForKey(string key);
	}

	public interface ILocationManager
	{
		GeographicPoint CurrentLocation { get; set; }
		Task<GeographicPoint> GetCurrentLocationAsync();
		Task<GeographicPoint> LastKnownLocationAsync();
	}

	public interface IDeviceDebugger
	{
		void ShowMessage(string title, string message);
	}

	public class GeographicPoint
	{
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }

		public GeographicPoint(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}
	}

	public class MapCoordinate
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	/// <summary>
	/// An event written to the phone's calendar; OutlookID receives the id the calendar gave it.
	/// </summary>
	public class CalendarSync
	{
		public string Subject { get; set; }
		public string Notes { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public string OutlookID { get; set; }
	}

	public class AttachmentData
	{
		public string FileName { get; set; }
		public byte[] Data { get; set; }
	}

	/// <summary>
	/// A platform screen showing a controller (the Android app passes none).
	/// </summary>
	public class ViewController
	{
	}

	public enum DisplayOrientation
	{
		Portrait,
		Landscape
	}

	/// <summary>
	/// The folders of an application's files, below OSManager.GetAppPath.
	/// </summary>
	public enum ApplicationPath
	{
		Root,
		Documents,
		Temp
	}

	public enum UserTypes
	{
		User,
		Administrator
	}

	public enum FileshareImageType
	{
		Jpeg,
		Png
	}

	public enum PhotoInputSourceType
	{
		Camera,
		Gallery
	}

	/// <summary>
	/// Switches the platform sets at start, before the first screen.
	/// </summary>
	public static class CompatibilitySettings
	{
		public static bool DisableAutoHideBlockingTask { get; set; }
		public static bool AlwaysShowAppOverview { get; set; }
		public static bool UseInternalMap { get; set; }
	}

	/// <summary>
	/// File modes as OSManager.OpenFile takes them; each converts to System.IO's.
	/// </summary>
	public struct FileMode
	{
		readonly System.IO.FileMode value;

		FileMode(System.IO.FileMode value)
		{
			this.value = value;
		}

		public static readonly FileMode Open = new FileMode(System.IO.FileMode.Open);
		public static readonly FileMode Create = new FileMode(System.IO.FileMode.Create);

		public static implicit operator System.IO.FileMode(FileMode mode)
		{
			return mode.value;
		}
	}

	public struct FileAccess
	{
		readonly System.IO.FileAccess value;

		FileAccess(System.IO.FileAccess value)
		{
			this.value = value;
		}

		public static readonly FileAccess Read = new FileAccess(System.IO.FileAccess.Read);
		public static readonly FileAccess Write = new FileAccess(System.IO.FileAccess.Write);

		public static implicit operator System.IO.FileAccess(FileAccess access)
		{
			return access.value;
		}
	}
}

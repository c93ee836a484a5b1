/*
 * Implements ILocationManager without reading any device location. The current location is a fixed
 * point, and both async lookups return null instead of a task.
 */
using Android.Locations;
using MobileClient.Core;

namespace MobileClient.Android.Managers
{
	class AndroidLocationManager : ILocationManager
	{
		#region ILocationManager implementation

		public MobileClient.Core.GeographicPoint CurrentLocation {
			// Each read builds a new point (1, 1), and the setter discards any assigned value.
			get{ return new MobileClient.Core.GeographicPoint (1, 1); }
			set{ }
		}

		public System.Threading.Tasks.Task<MobileClient.Core.GeographicPoint> GetCurrentLocationAsync ()
		{
            return null;
		}

		public System.Threading.Tasks.Task<MobileClient.Core.GeographicPoint> LastKnownLocationAsync ()
		{
            return null;
		}

		#endregion

	}
}

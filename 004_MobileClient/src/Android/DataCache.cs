using System;
using System.Collections.Generic;

namespace MobileClient.Android
{
	/// <summary>
	/// Keeps objects that intents and bundles cannot carry; they pass the key instead.
	/// </summary>
	public static class DataCache
	{
		static readonly Dictionary<string, object> objects = new Dictionary<string, object>();

		public static string InsertObject(object value)
		{
			var key = Guid.NewGuid().ToString("N");
			lock (objects)
				objects[key] = value;
			return key;
		}

		public static T GetObject<T>(string key)
		{
			object value;
			lock (objects)
				objects.TryGetValue(key ?? string.Empty, out value);
			return value is T ? (T)value : default(T);
		}
	}
}

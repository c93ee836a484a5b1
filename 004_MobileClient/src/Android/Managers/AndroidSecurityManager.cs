/*
 * Satisfies ISecurityManager without storing anything: every read returns an empty string, every
 * key is reported as existing, and writes are discarded while SetValueForKey returns true.
 */
using MobileClient.Core;
using Debug = System.Diagnostics.Debug;

namespace MobileClient.Android.Managers
{
	class AndroidSecurityManager : ISecurityManager
	{
		public string this[string key] 
		{
			get
			{
				return "";
			}
			set
			{
				;
			}
		}

		public bool KeyExists(string key)
		{
			return true;
		}

		public bool SetValueForKey(string key, string value)
		{
			return true;
		}

		public string ValueForKey(string key)
		{
			return "";
		}
	}
}

using Newtonsoft.Json.Linq;

namespace MobileClient.Core.Displays
{
	/// <summary>
	/// A configured view: its name, type, captions and icon, and the settings its controller
	/// reads (the view's JSON object).
	/// </summary>
	public class MobileView
	{
		public string Name { get; private set; }
		public JObject Settings { get; private set; }

		public MobileView(string name, JObject settings)
		{
			Name = name;
			Settings = settings;
		}

		/// <summary>The controller's name without "Controller", for example List.</summary>
		public string Type
		{
			get { return Get<string>("type"); }
		}

		public string Caption
		{
			get { return Get("caption", Name); }
		}

		public string Description
		{
			get { return Get<string>("description"); }
		}

		/// <summary>
		/// The setting under key, or defaultValue when the view has none.
		/// </summary>
		public T Get<T>(string key, T defaultValue = default(T))
		{
			var token = Settings[key];
			return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
		}

		/// <summary>
		/// The platform's image for the view's "icon" setting (the same image either way), or null.
		/// </summary>
		public object GetIcon(ApplicationManager appManager, bool highlighted)
		{
			return appManager.ResourceManager.GetImage(Get<string>("icon"));
		}
	}
}

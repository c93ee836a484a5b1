using System;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;

namespace MobileClient.Core.Controllers
{
	/// <summary>
	/// A web page: the view's "url".
	/// </summary>
	public class WebController : Controller
	{
		public WebController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			Url = new Uri(view.Get<string>("url"));
		}

		public Uri Url { get; private set; }
	}
}

/*
 * Resource dictionary filled from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Themes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DarkTheme : ResourceDictionary
	{
		public DarkTheme()
		{
			// Loads the XAML-declared resources into this dictionary.
			InitializeComponent();
		}
	}
}

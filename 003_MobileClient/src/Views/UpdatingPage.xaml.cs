/*
 * Declares a Xamarin.Forms content page whose layout comes from compiled XAML, loaded by its
 * constructor.
 */
using Chat.Messaging;
using Chat.Puzzles;

using MobileClient.Messaging;
using MobileClient.Data;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdatingPage : ContentPage
	{
		public UpdatingPage()
		{
			// Builds the controls declared in XAML, so they exist before use.
			InitializeComponent();
		}
	}
}

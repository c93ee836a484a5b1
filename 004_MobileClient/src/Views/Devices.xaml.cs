namespace MobileClient.Views {
	
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Devices.xaml")]
	public partial class Devices : global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// The XAML build step regenerates this file from Devices.xaml; the field name follows the
		/// x:Name there.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Xamarin.Forms.ListView DevicesList;
	}
}

namespace MobileClient.Views {
	
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("EditTopic.xaml")]
	public partial class EditTopic : global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// The XAML build step regenerates this file; the code-behind focuses topicName, so the
		/// x:Name in EditTopic.xaml must keep that name.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Xamarin.Forms.Entry topicName;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::MobileClient.Behaviors.MinLengthValidator nameRequiredFieldValidator;
	}
}

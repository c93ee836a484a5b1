namespace MobileClient.Views {
	
	
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("CreateInvite.xaml")]
	public partial class CreateInvite : global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// The XAML build step regenerates this file, so edits here are lost; rename the x:Name in
		/// CreateInvite.xaml instead, since the code-behind focuses teName and Email by these
		/// names.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Xamarin.Forms.Entry teName;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::MobileClient.Behaviors.MinLengthValidator nameRequiredFieldValidator;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Xamarin.Forms.Entry Email;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::MobileClient.Behaviors.EmailValidatorBehavior emailValidator;
	}
}

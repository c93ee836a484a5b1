/*
 * Page built from its XAML; OnBack closes it by popping the top page of the modal navigation
 * stack.
 */
using System;
using MobileClient.ViewModels;
using PAClientShared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DirectMessages : ContentPage
	{
		public DirectMessages()
		{
			InitializeComponent();
		}

		public void OnBack(object sender, EventArgs args)
		{
			Navigation.PopModalAsync();
		}
	}
}

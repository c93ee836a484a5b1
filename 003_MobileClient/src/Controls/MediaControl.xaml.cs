/*
 * A XAML-compiled ContentView whose tap handler raises the tap again as ImageTapped.
 */
using System;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaControl : ContentView
    {
        public event EventHandler ImageTapped;
       
        public MediaControl()
        {
            
            // Builds the children defined in XAML, so it has to run before they are used.
            InitializeComponent();
            
        }

       private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Subscribers receive the original sender and arguments, not this control.
            this.ImageTapped?.Invoke(sender, e);
        }
    }
}

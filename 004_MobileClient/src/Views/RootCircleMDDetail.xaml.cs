/*
 * Backs a XAML-compiled page whose constructor only builds the user interface its markup declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootCircleMDDetail : ContentPage
    {
        public RootCircleMDDetail()
        {
            InitializeComponent();
        }
    }
}

/*
 * A ListView subclass that adds no behaviour beyond the base ListView.
 */
using MobileClient.ViewModels;
using Xamarin.Forms;

namespace MobileClient.Controls
{
    public class CustomListView : ListView
    {
        public CustomListView(){
            
        }
    }
}

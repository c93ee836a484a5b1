// Stand-in for BottomBar.XamarinForms' BottomBarPage (not served): a tabbed page whose tabs a phone
// shows at the bottom; SelectedIndex picks the current child.
using Xamarin.Forms;

namespace BottomBar.XamarinForms
{
    public class BottomBarPage : TabbedPage
    {
        /// <summary>
        /// All tabs keep their titles shown; nothing else depends on it.
        /// </summary>
        public bool FixedMode { get; set; }

        public int SelectedIndex
        {
            get => Children.IndexOf(CurrentPage);
            set => CurrentPage = Children[value];
        }
    }
}

// Stand-in for the Forms9Patch popup base (not served): a page pushed as a modal while IsVisible is true.
using System.Linq;
using Xamarin.Forms;

namespace Forms9Patch
{
    public class PopupBase : ContentPage
    {
        INavigation _host;

        protected PopupBase()
        {
            IsVisible = false;
        }

        public bool IsAnimationEnabled { get; set; }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(IsVisible))
                return;

            if (IsVisible && _host == null)
            {
                _host = Application.Current.MainPage.Navigation;
                _host.PushModalAsync(this, IsAnimationEnabled);
                OnShown();
            }
            else if (!IsVisible && _host != null)
            {
                if (_host.ModalStack.LastOrDefault() == this)
                    _host.PopModalAsync(IsAnimationEnabled);
                _host = null;
            }
        }

        protected virtual void OnShown()
        {
        }

        // Back closes the popup, as a tap outside it does on a phone.
        protected override bool OnBackButtonPressed()
        {
            IsVisible = false;
            return true;
        }
    }
}

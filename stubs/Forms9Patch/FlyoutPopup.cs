// Stand-in for Forms9Patch.FlyoutPopup (not served): a popup that closes itself after a while.
using System;
using Xamarin.Forms;

namespace Forms9Patch
{
    public class FlyoutPopup : PopupBase
    {
        readonly TimeSpan _popAfter;

        public FlyoutPopup(TimeSpan popAfter)
        {
            _popAfter = popAfter;
        }

        public StackOrientation Orientation { get; set; }

        public bool BackgroundInputTransparent { get; set; }

        public Color PageOverlayColor { get; set; }

        protected override void OnShown()
        {
            Device.StartTimer(_popAfter, () =>
            {
                IsVisible = false;
                return false;
            });
        }
    }
}

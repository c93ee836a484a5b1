// Stand-in for Forms9Patch.BubblePopup (not served): a popup pointing at its target element.
using Xamarin.Forms;

namespace Forms9Patch
{
    public class BubblePopup : PopupBase
    {
        public BubblePopup(VisualElement target)
        {
            Target = target;
        }

        public VisualElement Target { get; set; }

        public float BorderRadius { get; set; }

        public float BorderWidth { get; set; }

        public float OutlineWidth { get; set; }

        public float PointerCornerRadius { get; set; }

        public float PointerLength { get; set; }
    }
}
